/*
 * Declares a contract exposing a read-write connection string for repositories.
 */
namespace LanreTor.Domain.Repository
{
    public interface IRepositoryConnection
    {
        string ConnectionString { get; set; }  

    }
}

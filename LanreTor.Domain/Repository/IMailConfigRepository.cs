/*
 * Declares MailConfig storage with a parameterless Get beside the inherited id-based one.
 */
using LanreTor.Domain.Model;

namespace LanreTor.Domain.Repository
{
    public interface IMailConfigRepository : IRepository<MailConfig>
    {
        MailConfig Get();
    }
}

/*
 * Declares the generic id-based get, list, create, update and delete contract that most
 * repositories here extend.
 */
using System.Collections.Generic;

namespace LanreTor.Domain.Repository
{
    public interface IRepository<T>
    {
        T Get(int id);
        List<T> GetList();

        void Create(T entity);
        void Update(T entity);
        void Delete(T entity);
    }
}

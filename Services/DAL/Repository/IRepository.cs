using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.DAL.Repository
{
    /// <summary>
    /// Rows of the table named after T, one column per property of T, keyed by Id.
    /// </summary>
    public interface IRepository<T> where T : class, new()
    {
        /// <summary>
        /// Rows whose columns equal every property of criteria (e.g. new { UserName = name }).
        /// </summary>
        IList<T> Find(object criteria);

        /// <summary>
        /// Adds the row and sets entity.Id to the new key.
        /// </summary>
        void Insert(T entity);

        void Update(T entity);

        void Delete(T entity);
    }
}

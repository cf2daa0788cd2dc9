/*
 * Read access to a stored collection, returned as a queryable of T.
 */
using System.Linq;

namespace ParserInterfaces
{
    public interface IDal<T>
    {
        IQueryable<T> Search();
    }
}

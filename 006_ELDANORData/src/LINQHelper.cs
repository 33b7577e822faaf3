/*
 * Splits a sequence into consecutive lazy batches that share one enumerator, so each batch must be
 * read to its end before the next is requested; 5 items with size 2 give [1,2], [3,4], [5].
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Controllers
{
    internal static class LINQHelper
    {
        public static IEnumerable<IEnumerable<T>> Batch<T>(
            this IEnumerable<T> source, int batchSize)
        {
            using (var enumerator = source.GetEnumerator())
                while (enumerator.MoveNext())
                    yield return YieldBatchElements(enumerator, batchSize - 1);
        }

        private static IEnumerable<T> YieldBatchElements<T>(
            IEnumerator<T> source, int batchSize)
        {
            yield return source.Current;
            for (var i = 0; i < batchSize && source.MoveNext(); i++)
                yield return source.Current;
        }
    }
}

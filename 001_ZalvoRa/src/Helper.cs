/*
 * Gathers every item in a mailbox folder by calling FindItem repeatedly in pages of 100 and
 * keeping only items of type T. The second method works the same way, but it also passes a search
 * restriction and asks for all item properties.
 */
using System.Collections.Generic;
using System.Linq;
using Independentsoft.Exchange;

namespace ZalvoRa.Services
{
    public static class Helper
    {
        /// <summary>
        /// The offset in each response becomes the start of the next page request. The loop ends
        /// once that offset reaches the total count, so an empty folder yields an empty list after
        /// one request.
        /// </summary>
        public static List<T> PagingHelper<T>(Service pService, StandardFolder pFolder)
        {
            var returnList = new List<T>();
            var pagingOffset = 0;

            var view = new IndexedPageView(pagingOffset, IndexBasePoint.Beginning, 100);

            var response = pService.FindItem(pFolder, view);

            while (true)
            {
                pagingOffset = response.IndexedPagingOffset;
                // OfType drops every item that is not a T, so the list can hold fewer entries than
                // the folder's total.
                returnList.AddRange(response.Items.OfType<T>());

                if (response.IndexedPagingOffset >= response.TotalItemsInView) break;

                view = new IndexedPageView(pagingOffset, IndexBasePoint.Beginning, 100);

                response = pService.FindItem(pFolder, view);
            }

            return returnList;
        }

        public static List<T> PagingHelperWithRestriction<T>(Service pService, StandardFolder pFolder, Restriction pRestriction)
        {
            var returnList = new List<T>();
            var pagingOffset = 0;

            var view = new IndexedPageView(pagingOffset, IndexBasePoint.Beginning, 100);

            var response = pService.FindItem(pFolder, ItemPropertyPath.AllPropertyPaths, pRestriction, view);

            while (true)
            {
                pagingOffset = response.IndexedPagingOffset;
                returnList.AddRange(response.Items.OfType<T>());

                if (response.IndexedPagingOffset >= response.TotalItemsInView) break;

                view = new IndexedPageView(pagingOffset, IndexBasePoint.Beginning, 100);

                response = pService.FindItem(pFolder, ItemPropertyPath.AllPropertyPaths, pRestriction, view);
            }

            return returnList;
        }


    }
}

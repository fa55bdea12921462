/*
 * Serves fixed game lists built from inspector data. Awake fills each payload's screenshot bytes
 * with its texture encoded as PNG, then groups the three arrays as pages 0, 1 and 2. GetGames
 * returns one page's metadata, and GetPageWithServerDelay waits two seconds before handing that
 * page to a callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public class PayloadGenerator : MonoBehaviour
    {
        [SerializeField] private Payload[] _payloadItems;
        [SerializeField] private Payload[] _payloadItems2;
        [SerializeField] private Payload[] _payloadItems3;

        private Payload[][] _pages;

        /// <summary>
        /// Always 3 after Awake, because _pages is built from exactly three arrays.
        /// </summary>
        public int PageCount { get { return _pages.GetLength(0); } }

        void Awake()
        {
            foreach (var item in _payloadItems)
            {
                item.sharedGameMeta.sharedGameScreenshot.bytes = item.screenshot.EncodeToPNG();
            }

            foreach (var item in _payloadItems2)
            {
                item.sharedGameMeta.sharedGameScreenshot.bytes = item.screenshot.EncodeToPNG();
            }

            foreach (var item in _payloadItems3)
            {
                item.sharedGameMeta.sharedGameScreenshot.bytes = item.screenshot.EncodeToPNG();
            }

            _pages = new Payload[][] { _payloadItems, _payloadItems2, _payloadItems3 };
        }

        /// <summary>
        /// Meant to run as a coroutine; the callback gets null for a page number past the end.
        /// </summary>
        public IEnumerator GetPageWithServerDelay(string endpoint, int pageNumber, System.Action<SharedGameMeta[]> callback)
        {
            yield return new WaitForSeconds(2);
            callback(GetGames(pageNumber));
        }

        public SharedGameMeta[] GetGames(int pageNumber)
        {
            // Any page past the last returns null: with three pages, page 3 logs a warning and
            // returns null, so callers must handle null.
            if (pageNumber > PageCount - 1)
            {
                Debug.LogWarning("Max Pages Reached");
                return null;
            }
            Payload[] componentsOnPage = _pages[pageNumber];
            SharedGameMeta[] retVal = new SharedGameMeta[componentsOnPage.Length];
            for (int i = 0; i < componentsOnPage.Length; i++)
            {
                retVal[i] = componentsOnPage[i].sharedGameMeta;
            }
            return retVal;
        }
    }
}

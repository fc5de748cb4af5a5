/*
 * Extension contract with two string-returning handlers that take command data and event
 * arguments; the second also receives the added elements' integer IDs.
 */
using System;
using System.Collections.Generic;

namespace ProdLib_Common
{
    public interface IItemRevitExtension
    {
        String OnInsertRequested(Object commanddata, EventArgs e);
        String AfterInsertRequested(Object commanddata, EventArgs e, IList<int> addedElementsIds);
    }
}

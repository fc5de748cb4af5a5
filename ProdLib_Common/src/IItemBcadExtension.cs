/*
 * Extension contract with one handler that takes command data and event arguments and returns a
 * string.
 */
using System;

namespace ProdLib_Common
{
    public interface IItemBcadExtension
    {
        String OnInsertRequested(Object commanddata, EventArgs e);
    }
}

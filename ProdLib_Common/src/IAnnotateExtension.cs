/*
 * Extension contract: Execute takes command data and event arguments and returns a string.
 */
using System;

namespace ProdLib_Common
{
    public interface IAnnotateExtension
    {
        String Execute(Object commanddata, EventArgs e);
    }
}

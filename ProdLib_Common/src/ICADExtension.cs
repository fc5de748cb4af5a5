/*
 * Extension contract: Execute takes command data and a parameter string and returns a string.
 */
using System;

namespace ProdLib_Common
{
    public interface ICADExtension
    {
        String Execute(Object commanddata, String parameters);
    }
}

/*
 * Holds static collections shared across the process: a message queue, a list of return values,
 * and call data keyed by string.
 */
using System;
using System.Collections.Generic;
using ElreRia;
using ProdLib_Common;
namespace SolriTia.ClientUI
{
    public class ThreadMessageHandler 
    {
        public static Queue<ActionInformation> MessageQueue = new Queue<ActionInformation>();
        public static List<ActionReturnValue> ActionReturnValues = new List<ActionReturnValue>();
        /// <summary>
        /// With the default comparer, keys are case-sensitive, and Add throws on a duplicate key.
        /// </summary>
        public static Dictionary<String, ExtensionCallData> ExtensionCallDatas = new Dictionary<String, ExtensionCallData>();
    }
}

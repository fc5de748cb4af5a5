/*
 * Runs a supplier's CAD extension DLL. The DLL's certificate is checked first, then the assembly
 * is loaded or reused if already loaded. The first exported type that implements ICADExtension is
 * created, and its Execute method is invoked with the call's parameters. The result is the
 * extension's string, an error message, or empty.
 */
using ElreRia;
using ProdLib_Common;
using System;
using System.Data.Common;
using System.IO;
using System.Reflection;

namespace ElreRia
{
    public static class ExtensionsTools
    {
        public static string LaunchCADExtension(ExtensionCallData calldata)
        {
            string ret = "";

            // A failed certificate check ends the call before anything from the DLL is loaded, and
            // the check's message becomes the result.
            try
            {
                Helpers.VerifyFileCertificate(calldata.DllFilePath, calldata.SupplierGuid, true);
            }
            catch (Exception e)
            {
                return e.Message;
            }

            var assembly = FileHelpers.LoadAssemblyOrUseLoaded(calldata.DllFilePath);
            try
            {
                var assemblyTypes = assembly.GetExportedTypes();
                Type reqType = null;
                // Only the first matching exported type is used: the inner break stops the
                // interface scan and the outer break stops the type scan.
                foreach (var exp in assemblyTypes)
                {
                    var iface = exp.GetInterfaces();
                    foreach (Type type in iface)
                    {
                        if (type == typeof(ProdLib_Common.ICADExtension))
                        {
                            reqType = exp;
                            break;
                        }
                    }
                    if (reqType != null)
                        break;
                }

                MethodInfo method = null;
                if (reqType != null)
                {
                    method = reqType.GetMethod("Execute");
                }

                if (method != null)
                {
                    // Execute receives two arguments: the first is always null and the second is
                    // the caller's parameters.
                    object[] args2 = new object[] { null, calldata.Parameters };
                    try
                    {
                        object objType = Activator.CreateInstance(reqType);
                        ret = (string)(method.Invoke(objType, args2));
                    }
                    catch (Exception e)
                    {
                        string message = "";
                        var ex = e;
                        // Reflection wraps exceptions thrown by Execute, so walking InnerException
                        // collects every level. A two-level chain yields the wrapper's message and
                        // then the extension's own message, one per line.
                        do
                        {
                            message += ex.Message + "\n"; 
                            ex = ex.InnerException;
                        } while (ex != null);

                        return "Error in Execute()-method. File: " + calldata.DllFilePath + ", Message: \n" + message;
                    }
                }
            }
            catch (Exception e )
            {
                var x = e.Message;
            }
            // Stays empty when no matching type or Execute method is found, or when the outer
            // catch is reached.
            return ret;
        }
    }
}

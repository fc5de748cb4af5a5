#region "usings"
using System;
using System.Collections.Generic;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
#endregion
namespace ProdLib_Common
{
    public class clsCodedomCompiler
    {
        public static string CompileSourceToDll(string sSourceFile, List<string> additionalReferencedAssemblies = null)
        {
            // sSourceFile elérési útjának és nevének magadása
            string sExtLessFileName = sSourceFile.Substring(0, sSourceFile.LastIndexOf("."));
            // tehát a sOutputFile ugyanannak a helynek és névnek fog számítani, csak a .dll extension-nal
            return CompileSourceToDll(sSourceFile, sExtLessFileName + ".dll", additionalReferencedAssemblies);
        }

        /// <summary>
        /// Returns an empty string on success, or otherwise the first error with its line number.
        /// The provider is chosen by extension, with only .cs and .vb accepted.
        /// </summary>
        public static string CompileSourceToDll(string sSourceFile, string sOutputFile, List<string> additionalReferencedAssemblies = null)
        {
            // Pointer to a class wich implements the ICodeCompiler
            CodeDomProvider provider = null;

            // Determine the source file extension, only source .cs and .vb files ar supported

            FileInfo fileInfo = new FileInfo(sSourceFile);

            // Initializes a new instance of the CSharpCodeProvider for .cs files
            if (fileInfo.Extension.ToLower(CultureInfo.InvariantCulture) == ".cs")
            {
                provider = CodeDomProvider.CreateProvider("CSharp");
            }
            // Initializes a new instance of the VBCodeProvider for .vb files
            else if (fileInfo.Extension.ToLower(CultureInfo.InvariantCulture) == ".vb")
            {
                provider = CodeDomProvider.CreateProvider("VisualBasic");
            }
            else
            {
                return "Source file must have a .cs or .vb extension";
            }

            // Configure parameters
            CompilerParameters parameters = new CompilerParameters();
            // Add a reference to the assembly (e.g. mscorlib.dll)
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add("System.Core.dll");
            parameters.ReferencedAssemblies.Add("System.Xml.dll");
            parameters.ReferencedAssemblies.Add("System.Drawing.dll");
            parameters.ReferencedAssemblies.Add("System.Web.Extensions.dll");
            parameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            parameters.ReferencedAssemblies.Add("Microsoft.VisualBasic.dll");
            // This path is relative to the framework reference folder, not to the program folder.
            parameters.ReferencedAssemblies.Add(@"WPF\PresentationCore.dll");

            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string exefolder = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));

            // Helper assemblies are referenced from the folder of this library, so scripts can use
            // its types.
            string strToolsDLLPath = FileHelpers.PathCombine(exefolder, "ProdLib_Common.dll");
            parameters.ReferencedAssemblies.Add(strToolsDLLPath);

            string strClientDBDLLPath = FileHelpers.PathCombine(exefolder, "ElreRia.dll");
            parameters.ReferencedAssemblies.Add(strClientDBDLLPath);

            string strNetDxfDLLPath = FileHelpers.PathCombine(exefolder, "netDxf.dll");
            parameters.ReferencedAssemblies.Add(strNetDxfDLLPath);

            if (additionalReferencedAssemblies != null)
            {
                foreach (string resAssembly in additionalReferencedAssemblies)
                {
                    // An additional reference is first taken as given, then looked for next to
                    // this library. If it is found in neither place, it is dropped silently.
                    if (File.Exists(resAssembly))
                    {
                        parameters.ReferencedAssemblies.Add(resAssembly);
                    }
                    else
                    {
                        string resAssemplyPathFixed = FileHelpers.PathCombine(exefolder, resAssembly);
                        if (File.Exists(resAssemplyPathFixed))
                        {
                            parameters.ReferencedAssemblies.Add(resAssemplyPathFixed);
                        }
                    }
                }
            }
            // a paraméterben kapott hely és név lesz használva
            // Save the assembly as a physical file.
            if (sOutputFile != null)
            {
                parameters.OutputAssembly = sOutputFile;
                parameters.GenerateInMemory = false;
            }
            // VAGY SEHOVA! A mem-be kell fordítani.
            else
            {
                // Set whether to compile in memory.  
                parameters.GenerateInMemory = true;
            }
            string sSource = "";
            using (StreamReader sr = new StreamReader(sSourceFile))
            {
                sSource = sr.ReadToEnd();
            }
            // The whole file is compiled as a single source unit.
            CompilerResults results = provider.CompileAssemblyFromSource(parameters, new string[] { sSource });
            provider.Dispose();
            if (results.Errors.HasErrors ) 
            {
                foreach (CompilerError err in results.Errors)
                {
                    if (!err.IsWarning)
                    {
                        // Only the first error is reported, even when there are more.
                        return err.ErrorText + ", Line: " + err.Line;
                    }
                }
            }
            return "";
        }
    }
}

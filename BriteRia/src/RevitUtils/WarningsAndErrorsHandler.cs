/*
 * Hooks itself into one transaction's failure handling as its preprocessor. It deletes warnings
 * and asks for a rollback at the first failure of any other severity. ErrorMessage and
 * ErrorSeverity describe the last message examined, which is the first non-warning, or the final
 * warning when only warnings occurred.
 */
using Autodesk.Revit.DB;

namespace RevitUtils
{
    public class WarningsAndErrorsHandler : IFailuresPreprocessor
    {
        public string ErrorMessage { get; set; } = "";
        public string ErrorSeverity { get; set; } = "";

        public WarningsAndErrorsHandler(Transaction tran)
        {
            FailureHandlingOptions fho = tran.GetFailureHandlingOptions();
            fho.SetFailuresPreprocessor(this);
            // Failures are cleared once the transaction has been rolled back.
            fho.SetClearAfterRollback(true);
            tran.SetFailureHandlingOptions(fho);
        }

        public FailureProcessingResult PreprocessFailures(FailuresAccessor fa)
        {
            foreach (FailureMessageAccessor fm in fa.GetFailureMessages())
            {
                FailureDefinitionId id = fm.GetFailureDefinitionId();
                try
                {
                    ErrorMessage = fm.GetDescriptionText();
                }
                catch
                {
                    ErrorMessage = "Unknown Error";
                }
                try
                {
                    // If reading the severity throws, the message is neither deleted nor treated
                    // as a rollback trigger, and the loop moves on to the next message.
                    FailureSeverity severity = fm.GetSeverity();
                    ErrorSeverity = severity.ToString();
                    if (severity == FailureSeverity.Warning)
                    {
                        fa.DeleteWarning(fm);
                    }
                    else
                    {
                        return FailureProcessingResult.ProceedWithRollBack;
                    }
                }
                catch { /*leave it as is*/ }
            }
            return FailureProcessingResult.Continue;
        }
    }
}

/*
 * Subscribes to the application-wide FailuresProcessing event from construction until disposal, so
 * it sees failures from every transaction in that span, not just one. Each warning is deleted;
 * other failures are left in place and only recorded.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace RevitUtils
{
    public class WarningsHandler : IDisposable
    {
        public FailureDefinitionId ErrorId { get; private set; }
        public string ErrorMessage { get; private set; }
        public FailureSeverity ErrorSeverity { get; private set; }

        private Application m_app;

        public WarningsHandler(Application app)
        {
            m_app = app;
            m_app.FailuresProcessing += ProcessFailures;
        }

        /// <summary>
        /// Dispose is an explicit interface member, so it runs only through an IDisposable
        /// reference such as a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            m_app.FailuresProcessing -= ProcessFailures;
        }

        private void ProcessFailures(object sender, FailuresProcessingEventArgs e)
        {
            FailuresAccessor fa = e.GetFailuresAccessor();
            foreach (FailureMessageAccessor fm in fa.GetFailureMessages())
            {
                // All three properties are overwritten for each message, so afterwards they
                // describe the last failure in the list.
                ErrorId = fm.GetFailureDefinitionId();
                try
                {
                    ErrorMessage = fm.GetDescriptionText();
                }
                catch
                {
                    ErrorMessage = "Unknown Error";
                }
                ErrorSeverity = fm.GetSeverity();
                if (ErrorSeverity == FailureSeverity.Warning)
                {
                    fa.DeleteWarning(fm);
                }
            }
        }
    }
}

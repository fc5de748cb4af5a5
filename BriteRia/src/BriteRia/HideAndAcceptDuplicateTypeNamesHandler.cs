/*
 * Copy-paste helpers: on a type name clash the types already in the destination are kept, and the
 * duplicate-copy warning is deleted before failure processing continues.
 */
using Autodesk.Revit.DB;

namespace BriteRia
{
	class HideAndAcceptDuplicateTypeNamesHandler : IDuplicateTypeNamesHandler
	{
		public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
		{
			return DuplicateTypeAction.UseDestinationTypes;
		}
	}

	class HidePasteDuplicateTypesPreprocessor : IFailuresPreprocessor
	{
		public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
		{
			foreach (FailureMessageAccessor fma in failuresAccessor.GetFailureMessages())
			{
				if (fma.GetFailureDefinitionId() == BuiltInFailures.CopyPasteFailures.CannotCopyDuplicates)
				{
					// Only this warning is removed; other failures go through normal processing.
					failuresAccessor.DeleteWarning(fma);
				}
			}
			return FailureProcessingResult.Continue;
		}
	}
}

namespace ProdLib_Common
{
    public static class Consts
    {
        /// <summary>
        /// FileFunctionName of the attachment that holds a shape's print settings.
        /// </summary>
        public const string AttachmentPrintSettingsFileName = "PrintSettings";
    }
}

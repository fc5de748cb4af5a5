/*
 * Declares two contracts keyed by a ClientContext: a provider of client data (visible attachments,
 * translations, localized text, property values, attachment paths), and an extension that builds a
 * product card from an XML file path using such a provider, passed in by the caller.
 */
using System.Collections.Generic;
using ProdLib_Common;

namespace ElreRia
{
    public interface IClientDataProvider
    {
        List<string> GetVisibleAttachments(ClientContext ctx);
        Dictionary<string, string> GetLocalizedTranslations(ClientContext ctx);
        string GetLocalizedText(ClientContext ctx, string text);
        List<List<PropertyValueInfo>> GetPropertyValuesWithInfo(ClientContext ctx);
        string GetAttachmentPath(ClientContext ctx, string attachmentGuid);
    }

    public interface IProductCardExtension
    {
        string CreateProductCard(ClientContext ctx, string xmlFilePath, IClientDataProvider provider);
    }
}

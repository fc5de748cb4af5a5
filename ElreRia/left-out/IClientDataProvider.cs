/*
 * Declares lookups keyed by a ClientContext: property values grouped into nested lists, localized
 * text and a translation map, an attachment path from a GUID string, and the visible attachments
 * as strings.
 */
using System.Collections.Generic;

namespace ElreRia;

public interface IClientDataProvider
{
    List<List<PropertyValueInfo>> GetPropertyValuesWithInfo(ClientContext ctx);

    string GetLocalizedText(ClientContext ctx, string text);

    Dictionary<string, string> GetLocalizedTranslations(ClientContext ctx);

    string GetAttachmentPath(ClientContext ctx, string attachmentGuid);

    List<string> GetVisibleAttachments(ClientContext ctx);
}

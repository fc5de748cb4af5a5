/*
 * Contract for building a product card as a string from a ClientContext, an XML file path and an
 * IClientDataProvider it can query.
 */
namespace ElreRia;

public interface IProductCardExtension
{
    string CreateProductCard(ClientContext ctx, string xmlFilePath, IClientDataProvider provider);
}

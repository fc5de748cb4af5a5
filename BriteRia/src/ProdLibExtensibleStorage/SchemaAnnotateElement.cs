using System;

namespace ProdLibExtensibleStorage
{
    /// <summary>
    /// The supplier whose annotate extension handles a placed instance. Written by that supplier's
    /// extension; the add-in only reads it.
    /// </summary>
    public class SchemaAnnotateElement : SchemaBase
    {
        static readonly Guid _guid = new Guid("f8946bfe-1b8c-4298-a54a-c0c5fa1c591f");
        static readonly string[] _fields = { "SupplierGuid" };

        protected override Guid SchemaGuid => _guid;

        protected override string SchemaName => "ProdLibAnnotateElement";

        protected override string[] FieldNames => _fields;

        public string SupplierGuid => GetValue("SupplierGuid");
    }

    /// <summary>
    /// The earlier form of SchemaAnnotateElement, still read from elements placed before it.
    /// </summary>
    public class SchemaAnnotateElement_Old : SchemaBase
    {
        static readonly Guid _guid = new Guid("941a6d4b-be45-4239-96bf-7efa33471ffb");
        static readonly string[] _fields = { "Supplier" };

        protected override Guid SchemaGuid => _guid;

        protected override string SchemaName => "SolriTiaAnnotateElement";

        protected override string[] FieldNames => _fields;

        public string SupplierGuid => GetValue("Supplier");
    }
}

/*
 * Gives an element a real API-level change by attaching and later deleting a throwaway
 * extensible-storage entity, so that raw memory writes placed between Pretouch and Clean take
 * effect. Each instance builds its own schema with a fresh Guid, public access and one string
 * field.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace RevitUtils
{
    public class PretouchElement: IDisposable
    {
        private Element _elem;
        private bool _touched;
        private Entity _dummyEntity;
        private Schema _dummySchema;

        public PretouchElement(Element elem)
        {
            _elem = elem;
            SchemaBuilder sb = new SchemaBuilder(Guid.NewGuid());
            sb.SetReadAccessLevel(AccessLevel.Public);
            sb.SetWriteAccessLevel(AccessLevel.Public);
            sb.SetSchemaName("ParamSchema");
            sb.AddSimpleField("value", typeof(string));
            _dummySchema = sb.Finish();
            _dummyEntity = new Entity(_dummySchema);
            _dummyEntity.Set<string>("value", "1.0");
        }

        public void Dispose()
        {
            Clean();
        }

        public void Pretouch()
        {
            _elem.SetEntity(_dummyEntity);
            _touched = true;
        }

        /// <summary>
        /// Deletes only after Pretouch has run, so Dispose after an explicit Clean does nothing.
        /// </summary>
        public void Clean()
        {
            if (_touched)
            {
                _elem.DeleteEntity(_dummySchema);
                _touched = false;
            }
        }
    }
}

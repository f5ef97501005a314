/*
 * Forwards the designer's generic serialize and deserialize calls to a
 * ComponentSerializationService, which is resolved from the service provider on every call.
 * Serialize writes only Component instances into a new store and returns that store. Deserialize
 * accepts only a SerializationStore and returns an empty array for any other input, null included.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
    public sealed class DesignerSerializationService : IDesignerSerializationService
    {
        private IServiceProvider serviceProvider;

        public DesignerSerializationService(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public ICollection Deserialize(object serializationData)
        {
            var store = serializationData as SerializationStore;
            // Any other data is treated as containing nothing, so it is never passed to the
            // component serializer.
            if (store == null)
                return new object[0];

            return serviceProvider.Resolve<ComponentSerializationService>().Deserialize(store);
        }

        public object Serialize(ICollection objects)
        {
            var svc = serviceProvider.Resolve<ComponentSerializationService>();
            SerializationStore result = null;
            using (var store = svc.CreateStore())
            {
                foreach (var obj in objects)
                {
                    if (obj is Component)
                        svc.Serialize(store, obj);
                }
                // Leaving the using block disposes the store, which closes it. The closed store is
                // what gets returned and later handed back to Deserialize.
                result = store;
            }

            return result;
        }
    }
}

using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Provides services for serialization and deserialization of object
    /// graphs at design time.
    /// </summary>
    /// <remarks>
    /// Same as standard DesignerSerializationService, but avoids
    /// using any services with pushed services or proxies.
    /// </remarks>
    public sealed class DesignerSerializationService : IDesignerSerializationService
    {
        /// <summary>
        /// Holds the provider passed in. Each call resolves the serialization service from it.
        /// </summary>
        private IServiceProvider serviceProvider;

        public DesignerSerializationService(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Deserializes previously serialized data at design time.
        /// This method is similar to the Deserialize method in the
        /// <see cref="T:System.ComponentModel.Design.Serialization.ComponentSerializationService"/> class, except that it performs
        /// the deserialization in an atomic fashion at the design
        /// level. Also, the objects being deserialized do not need to be added
        /// to the container.
        /// </summary>
        /// <param name="serializationData">An object that contains the previously serialized object graph.
        /// The serialization data must contain the object graph in its entirety
        /// for serialization to succeed; otherwise, an empty collection is returned.</param>
        /// <returns>
        /// A collection of objects that contains the deserialized objects.
        /// </returns>
        public ICollection Deserialize(object serializationData)
        {
            // Anything that is not a SerializationStore, null included, yields an empty array
            // rather than an exception.
            if (!(serializationData is SerializationStore store))
            {
                return new object[0];
            }

            // The store is handed to the component serialization service taken from the provider.
            // The service is looked up on each call and never cached.
            var coreSerializationService =
                this.serviceProvider.Resolve<ComponentSerializationService>();
            var deserializedObjects = coreSerializationService.Deserialize(store);
            return deserializedObjects;
        }

        /// <summary>
        /// Serializes the set of given objects into a serialization data object. This method
        /// is similar to the Serialize method in the
        /// <see cref="T:System.ComponentModel.Design.Serialization.ComponentSerializationService"/>
        /// class, except that it performs the serialization in an atomic fashion
        /// at the design level.
        /// </summary>
        /// <param name="objects">The objects to serialize.</param>
        /// <returns>
        /// An object containing the serialized state of the supplied set of
        /// objects.
        /// </returns>
        public object Serialize(ICollection objects)
        {
            // Only objects that derive from Component are written into the store. Anything else in
            // the collection is silently left out, and an empty or all-non-component collection
            // still produces a store.
            var coreSerializationService =
                this.serviceProvider.Resolve<ComponentSerializationService>();
            SerializationStore serializationResult = null;
            // The using block disposes the store before it is returned.
            using (var store = coreSerializationService.CreateStore())
            {
                foreach (var obj in objects)
                {
                    if (obj is Component)
                    {
                        coreSerializationService.Serialize(store, obj);
                    }
                }

                serializationResult = store;
            }

            return serializationResult;
        }
    }
}

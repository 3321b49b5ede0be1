/*
 * Presents an ITransaction to the runtime as an object whose name, inputs and outputs are copied
 * at construction. Input and output field names are enumerated once into separate Collections, in
 * their original order, so later changes to the transaction are not reflected. ObjectName reports
 * the transaction's name, while the metadata is shared by every instance.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;

namespace ixrinia.ApplicationContext
{
    public class TransactionObject : IObjectMetaInfoAccessor
    {
        private static readonly ObjectMetaInfo StaticObjectMetaInfo =
            new ObjectMetaInfo(typeof(TransactionObject));

        public TransactionObject(ITransaction transaction)
        {
            Name = transaction.Name;
            Inputs = CreateCollectionFromStringArray(transaction.InputFieldNames);
            Outputs = CreateCollectionFromStringArray(transaction.OutputFieldNames);
        }

        [PropertyCode(TransactionPropertyCodes.PrivateName)]
        [DisplayName("Name")]
        public string Name { get; private set; }

        [PropertyCode(TransactionPropertyCodes.PrivateInputs)]
        [DisplayName("Inputs")]
        public Collection Inputs { get; private set; }

        [PropertyCode(TransactionPropertyCodes.PrivateOutputs)]
        [DisplayName("Outputs")]
        public Collection Outputs { get; private set; }

        /// <summary>
        /// Adds each string in enumeration order; an empty sequence yields an empty Collection.
        /// </summary>
        private static Collection CreateCollectionFromStringArray(IEnumerable<string> arguments)
        {
            var collection = new Collection();
            foreach (var argument in arguments)
            {
                collection.Add(argument);
            }
            return collection;
        }

        public ObjectMetaInfo ObjectMetaInfo => StaticObjectMetaInfo;

        /// <summary>
        /// Unlike the static metadata, this varies per instance and equals the transaction name
        /// captured by the constructor.
        /// </summary>
        public string ObjectName => Name;
    }
}

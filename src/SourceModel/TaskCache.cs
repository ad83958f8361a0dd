/*
 * Model cache that stores a task's signature type and can be serialized. Signature is guarded by a
 * lock and is exposed as a static property symbol with default NIType.Unset. It is also reached
 * through the data type reference owner methods. OnModelEdits marks the cache dirty when the
 * reference element's transaction manager is dirty. It also copies the signature from the first
 * transaction that either sets a TaskSignature's Signature or inserts a TaskSignature into a
 * Diagram.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Language;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
	/// <summary>
	/// Caches FP design time information.
	/// </summary>
	internal sealed class TaskCache : BasicModelCache, IDataTypeReferenceOwner
	{
		/// <summary>
		/// The Task signature related to the Task document.
		/// </summary>
		public NIType Signature
		{
			get
			{
				// The getter and setter share signatureLock, so a value written on one thread is
				// read whole on another.
				lock (signatureLock)
				{
					return signature;
				}
			}

			private set
			{
				lock (signatureLock)
				{
					signature = value;
				}
			}
		}
		private readonly object signatureLock = new object();

		/// <inheritdoc />
		public override System.Xml.Linq.XName XmlElementName => System.Xml.Linq.XName.Get(nameof(TaskCache), Constants.Namespace);

		/// <summary>
		/// A symbol for Signature property.
		/// </summary>
		public static readonly PropertySymbol SignatureSymbol = ExposeStaticProperty<TaskCache>(
			nameof(Signature),
			cache => cache.Signature,
			(cache,value) => cache.Signature = (NIType)value,
			PropertySerializers.DataTypeSerializerDeferringDataTypeReferenceTableToParseComplete,
			NIType.Unset);

		private NIType signature = NIType.Unset;

		/// <summary>
		/// Creates instances of <see cref="TaskCache"/>.
		/// </summary>
		public static TaskCache Create(IElementCreateInfo createInfo)
		{
			// Initialize must run before the cache is used, and this factory pairs construction
			// with it.
			var cache = new TaskCache();
			cache.Initialize(createInfo);
			return cache;
		}

		/// <inheritdoc />
		public IEnumerable<string> OnModelEdits(TransactionEventArgs e)
		{
			// Comparing with true makes a null reference element count as not dirty, and IsDirty
			// is left as it was. IsDirty is only set here, never cleared.
			if (AssociatedEnvoy.ReferenceElement?.TransactionManager.IsDirty == true)
			{
				IsDirty = true;
			}
			// Returns at the first matching transaction, so if a batch has several signature edits
			// only the earliest is applied. The reported name marks the Signature property as
			// changed.
			foreach (TransactionItem transaction in e.Transactions)
			{
				TaskSignature taskSignature = transaction.TargetElement as TaskSignature;
				if (taskSignature != null && transaction.PropertyName == nameof(taskSignature.Signature))
				{
					Signature = taskSignature.Signature;
					return SignatureSymbol.Name.ToEnumerable();
				}

				taskSignature = transaction.AsComponentInsert<TaskSignature, Diagram>();
				if (taskSignature != null)
				{
					Signature = taskSignature.Signature;
					return SignatureSymbol.Name.ToEnumerable();
				}

			}

			return Enumerable.Empty<string>();
		}

		/// <inheritdoc/>
		public void SetOwnedDataType(NIType dataType, PropertySymbol symbol)
		{
			// The symbol is ignored because this cache owns a single data type, the signature.
			Signature = dataType;
		}

		/// <inheritdoc/>
		public NIType GetOwnedDataType(PropertySymbol symbol)
		{
			return Signature;
		}
	}
}

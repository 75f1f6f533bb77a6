using System;
using Tellerix.Common;
using Tellerix.Util.Common;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Tellerix.Outlook
{
	/// <summary>
	/// Represents the result of a successful or failed create, update, or delete operation in Outlook.
	/// </summary>
	public sealed class OutlookCudResult
	{
		readonly ReadOnlyCollection<Exception> errors;
		readonly OLRecordId id;
		readonly bool success;
		readonly OperationType operationType;

		/// <summary>
		/// Initializes a new instance of the <see cref="OutlookCudResult" /> class.
		/// </summary>
		/// <param name="operationType">Type of the operation.</param>
		/// <param name="success">if set to <c>true</c> if the operation succeeded.</param>
		/// <param name="id">The record ID. Each Outlook item has been assigned a unique ID that is persistent across sessions, so that the item may be uniquely addressed at any time, for example when fetching a name field or desiring to open the item. Each Outlook item instance receives an ID number when it is created. The ID number stays with that item from session to session.</param>
		/// <param name="errors">The errors of the operation. Must not be null; empty for a successful operation
		/// and non-empty for an unsuccessful one.</param>
		/// <exception cref="ArgumentException"> Thrown if either of these conditions occur: <br />
		/// * There are no errors for an unsuccessful create, update, or delete
		/// * There are one or more errors for a successful create, update, or delete</exception>
		public OutlookCudResult(OperationType operationType, bool success, OLRecordId id, params Exception[] errors)
		{
			// A null array is rejected before the length checks, so the two consistency rules
			// below can read errors.Length without a null test.
			ErrorCheck.NotNull(errors, "errors");
			// Success and errors must agree: a failure carries at least one exception and a
			// success carries none, so callers can trust Success alone.
			if (!success && errors.Length == 0)
			{
				throw new ArgumentException("No errors specified for unsuccessful Create, Update, or Delete operation");
			}
			if (success && errors.Length != 0)
			{
				throw new ArgumentException("Successful Create, Update, or Delete operation should not have errors");
			}

			// The wrapper is read-only, so callers of GetErrors cannot add or remove entries.
			this.errors = new ReadOnlyCollection<Exception>(errors);
			this.id = id;
			this.success = success;
			this.operationType = operationType;
		}

		/// <summary>
		/// Gets the outlook operation type that was performed.
		/// </summary>
		/// <value>The type of the operation.</value>
		public OperationType OperationType
		{
			get { return operationType; }
		}


		/// <summary>
		/// Gets the record ID of the Outlook item. The ID is persistent across sessions, so that the item may be uniquely addressed at any time.
		/// </summary>
		/// <value>The id.</value>
		public OLRecordId Id
		{
			get { return id; }
		}

		/// <summary>
		/// Gets a value indicating whether the create, update or delete operation succeeded.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if success; otherwise, <c>false</c>.
		/// </value>
		public bool Success
		{
			get { return success; }
		}

		/// <summary>
		/// Gets the list of exceptions that were thrown during the create, update or delete operation.
		/// An empty list when the operation succeeded.
		/// </summary>
		/// <returns>The errors of the operation.</returns>
		public IList<Exception> GetErrors()
		{
			// The same read-only list is returned on every call; Add or Remove on it throws
			// NotSupportedException.
			return errors;
		}		
	}
}

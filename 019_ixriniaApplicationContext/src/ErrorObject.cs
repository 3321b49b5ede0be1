/*
 * Holds one error's details as five auto-properties, each tagged with an error property code. All
 * are marked ReadOnly for property browsers yet keep public setters, so code can fill them while
 * browsers cannot edit them.
 */
using System;
using System.ComponentModel;
using ixrinia.Objects;
using ixrinia.Resources;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.ErrObject)]
    [DisplayName("Err")]
    public class ErrorObject
    {
		[PropertyCode(ErrorObjectPropertyCodes.NUMBER)]
		[ReadOnly(true)]
		public int Number
		{
			get;
			set;
		}

		[PropertyCode(ErrorObjectPropertyCodes.DESCRIPTION)]
		[ReadOnly(true)]
		public string Description
		{
			get;
			set;
		}

		[PropertyCode(ErrorObjectPropertyCodes.ACTION)]
		[ReadOnly(true)]
		public string Action
		{
			get;
			set;
		}

		[PropertyCode(ErrorObjectPropertyCodes.MACRO)]
		[ReadOnly(true)]
		public string Macro
		{
			get;
			set;
		}

		[PropertyCode(ErrorObjectPropertyCodes.LINE)]
		[ReadOnly(true)]
		public int Line
		{
			get;
			set;
		}

	}
}

namespace as400recio {

/// <summary>
/// Describes a field that holds an array of elements of one AS/400 data type.
/// </summary>
public class ArrayFieldDescription : FieldDescription {

	public ArrayFieldDescription() {
	}

	public ArrayFieldDescription(AS400Array dataType, CString name) : base((AS400DataType)dataType, name) {
	}

	public override CString getDDSDescription() {
		return new CString();
	}

	public void setDataType(AS400Array dataType) {
		if (dataType == null) {
			throw new NullPointerException("dataType");
		}
		dataType_ = dataType;
		// Calling getByteLength locks the array. It needs both the element type and the count to
		// be set first.
		length_ = dataType.getByteLength();
	}
};
}

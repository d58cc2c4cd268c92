using System.Text;

/// <summary>
/// Appends unsigned numbers digit by digit, without formatting them to a string first.
/// </summary>
public class StringBuilderX
{
	public StringBuilder builder;

	public StringBuilderX(int capacity)
	{
		builder = new StringBuilder(capacity);
	}

	public void AppendNoAlloc(uint value)
	{
		AppendNoAllocZeros(value, 1);
	}

	/// <summary>
	/// Appends value padded with leading zeros to at least digits digits: (5, 2) gives "05".
	/// </summary>
	public void AppendNoAllocZeros(uint value, int digits)
	{
		int start = builder.Length;
		do
		{
			builder.Insert(start, (char)('0' + value % 10));
			value /= 10;
			digits--;
		} while (value > 0 || digits > 0);
	}

	public string GetString()
	{
		return builder.ToString();
	}
}

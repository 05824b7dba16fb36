/*
 * Value types for the watch windows: a 4-bit Word, a 1-bit Bit and a 7-bit Address, each
 * range-checked when built from a byte or a hex string and read back as a plain byte. Each type is
 * tied to a HexConverter subclass, so edited text is parsed through that type's string operator.
 */
using System;
using System.Globalization;
using System.ComponentModel;

namespace FXMS
{
	/// <summary>
	/// TypeDescriptor looks up this attribute, so string edits of a Word go through WordConverter.
	/// </summary>
	[TypeConverter(typeof(WordConverter))]
	public class Word
	{
		private byte word;

		public Word()
		{
		}

		public static explicit operator Word(byte source)
		{
			// Out-of-range bytes throw rather than wrap: 0x10 fails, while 0xF is kept.
			if(source > 0xF)
			{
				throw new Exception("Wordクラスに変換できません");
			}
			Word word = new Word();
			word.word = (byte)(source & 0xF);
			return word;
		}

		public static explicit operator Word(string source)
		{
			// Parses hex without a prefix: "C" gives 12; "1F" parses but fails the range check,
			// and "100" makes byte.Parse itself throw.
			return (Word)byte.Parse(source, NumberStyles.HexNumber);
		}

		/// <summary>
		/// Implicit, so a Word can be used wherever a byte is expected.
		/// </summary>
		public static implicit operator byte(Word source)
		{
			return source.word;
		}

		public static explicit operator string(Word source)
		{
			return source.ToString();
		}

		public override string ToString()
		{
			// A single uppercase digit with no padding, so 10 gives "A".
			return word.ToString("X");
		}
	}

	[TypeConverter(typeof(BitConverter))]
	public class Bit
	{
		private byte bit;

		public Bit()
		{
		}

		public static explicit operator Bit(byte source)
		{
			// Only 0 and 1 are accepted; a string such as "2" parses but fails here.
			if(source > 0x1)
			{
				throw new Exception("Bitクラスに変換できません");
			}
			Bit bit = new Bit();
			bit.bit = (byte)(source & 0x1);
			return bit;
		}

		public static explicit operator Bit(string source)
		{
			return (Bit)byte.Parse(source, NumberStyles.HexNumber);
		}

		public static implicit operator byte(Bit source)
		{
			return source.bit;
		}

		public static explicit operator string(Bit source)
		{
			return source.ToString();
		}

		public override string ToString()
		{
			return bit.ToString("X");
		}
	}

	[TypeConverter(typeof(AddressConverter))]
	public class Address
	{
		private byte address;

		public Address()
		{
		}

		public static explicit operator Address(byte source)
		{
			if(source > 0x7F)
			{
				throw new Exception("Addressクラスに変換できません");
			}
			Address address = new Address();
			address.address = (byte)(source & 0x7F);
			return address;
		}

		public static explicit operator Address(string source)
		{
			return (Address)byte.Parse(source, NumberStyles.HexNumber);
		}

		public static implicit operator byte(Address source)
		{
			return source.address;
		}

		public static explicit operator string(Address source)
		{
			return source.ToString();
		}

		public override string ToString()
		{
			// Always two digits, so 5 shows as "05" and 0x7F as "7F".
			return address.ToString("X2");
		}
	}

	/// <summary>
	/// Converts between the string shown in the watch windows' PropertyGrid and a value, through the
	/// explicit string operator of the type; a string out of range is refused by its exception.
	/// </summary>
	public abstract class HexConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Adds strings to whatever the base TypeConverter already accepts.
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if(value is string)
			{
				return FromString((string)value);
			}
			return base.ConvertFrom(context, culture, value);
		}

		protected abstract object FromString(string source);
	}

	public class WordConverter : HexConverter
	{
		protected override object FromString(string source)
		{
			return (Word)source;
		}
	}

	public class BitConverter : HexConverter
	{
		protected override object FromString(string source)
		{
			return (Bit)source;
		}
	}

	public class AddressConverter : HexConverter
	{
		protected override object FromString(string source)
		{
			return (Address)source;
		}
	}
}

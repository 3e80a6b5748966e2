// A stand-in for the host CAD program's units: a length unit that shows and reads lengths in the
// drawing's unit. It is not the host program.
using System.Globalization;

namespace Autodesk.AdvanceSteel.DotNetRoots.Units
{
	public class UnitsSet
	{
		readonly Unit _length;

		public UnitsSet(Unit length)
		{
			_length = length;
		}

		public Unit GetUnit(Unit.eUnitType type)
		{
			return _length;
		}
	}

	/// <summary>
	/// A unit of length: its symbol, and how many millimetres one of it holds. Lengths are kept in
	/// millimetres and shown in the unit.
	/// </summary>
	public class Unit
	{
		public enum eUnitType
		{
			kLength
		}

		readonly string _symbol;
		readonly double _millimetres;

		public Unit(string symbol, double millimetres)
		{
			_symbol = symbol;
			_millimetres = millimetres;
		}

		/// <summary>The length in the unit, followed by its symbol.</summary>
		public string GetDisplayString(double value, bool b1, bool b2, bool b3, bool b4, char c, bool b5, bool b6)
		{
			return (value / _millimetres).ToString(CultureInfo.InvariantCulture) + " " + _symbol;
		}

		/// <summary>Whether the text is a number, with or without the unit's symbol after it.</summary>
		public bool IsValid(string text)
		{
			return TryParse(text, out _);
		}

		/// <summary>The length in millimetres that the text gives in the unit.</summary>
		public double GetDoubleValue(string text)
		{
			TryParse(text, out var value);
			return value;
		}

		bool TryParse(string text, out double value)
		{
			text = (text ?? "").Trim();
			if (text.EndsWith(_symbol))
				text = text.Substring(0, text.Length - _symbol.Length);
			var valid = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
			value *= _millimetres;
			return valid;
		}
	}
}

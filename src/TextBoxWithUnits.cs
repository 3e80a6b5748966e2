/*
 * Text box for a length that keeps a numeric value alongside its text. Parsing and formatting go
 * through the current document database's length unit or, without units, plain double text. Each
 * text change re-parses into the stored value without rewriting the text. Enter and focus loss
 * also rewrite the text in display form, and raise the bubbling ValueChanged event when the input
 * is accepted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.DocumentManagement;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
	public class TextBoxWithUnits : TextBox
	{
		public TextBoxWithUnits()
			: base()
		{
			// Units are read once, at construction, from the current document's database; the
			// using block disposes the database afterwards.
			using (OpenDatabase database = DocumentManager.GetCurrentDocument().CurrentDatabase)
			{
				MyUnits = database.Units;
			}

			DoubleValue = 0;
			AllowNegativeValues = true;

			this.LostFocus += new RoutedEventHandler(TextBoxWithUnits_LostFocus);
			this.TextChanged += new TextChangedEventHandler(TextBoxWithUnits_TextChanged);
			this.KeyDown += new KeyEventHandler(TextBoxWithUnits_KeyDown);
		}

		double CurrentValue;
		public bool AllowNegativeValues;
		UnitsSet MyUnits;
		
		/// <summary>
		/// Setting this rewrites Text, which fires TextChanged and so reruns ValidateInput(false)
		/// on the formatted string.
		/// </summary>
		public double DoubleValue
		{
			get
			{
				return CurrentValue;
			}
			set
			{
				CurrentValue = value;
				if (null != MyUnits)
				{
					Text = MyUnits.GetUnit(Unit.eUnitType.kLength).GetDisplayString(CurrentValue, false, false, false, false, ' ', false, false);
				}
				else
				{
					Text = CurrentValue.ToString();
				}
			}
		}

		public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextBoxWithUnits));
		public event RoutedEventHandler ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}

		private void RaiseValueChangedEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(TextBoxWithUnits.ValueChangedEvent);
			RaiseEvent(newEventArgs);
		}

		void TextBoxWithUnits_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Key == Key.Enter)
				{
					ValidateInput(true);
				}
			}
			catch (Exception err)
			{
				ExceptionHandler.Handle(err);
			}
		}

		void TextBoxWithUnits_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				ValidateInput(false);
			}
			catch (Exception err)
			{
				ExceptionHandler.Handle(err);
			}
		}

		void TextBoxWithUnits_LostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				ValidateInput(true);
			}
			catch (Exception err)
			{
				ExceptionHandler.Handle(err);
			}
		}

		private void ValidateInput(bool updateText)
		{
			try
			{
				// A negative length counts as invalid text when AllowNegativeValues is false.
				bool negative = MyUnits != null ? MyUnits.GetUnit(Unit.eUnitType.kLength).IsValid(Text) && MyUnits.GetUnit(Unit.eUnitType.kLength).GetDoubleValue(Text) < 0
					: double.TryParse(Text, out double parsed) && parsed < 0;
				if ((MyUnits == null || MyUnits.GetUnit(Unit.eUnitType.kLength).IsValid(Text)) && (AllowNegativeValues || !negative))
				{
					if (MyUnits != null)
					{
						if (updateText)
						{
							DoubleValue = MyUnits.GetUnit(Unit.eUnitType.kLength).GetDoubleValue(Text);
						}
						else
						{
							CurrentValue = MyUnits.GetUnit(Unit.eUnitType.kLength).GetDoubleValue(Text);
						}
					}
					else
					{
						double num = 0;
						if (double.TryParse(Text, out num))
						{
							if (updateText)
							{
								DoubleValue = num;
							}
							else
							{
								CurrentValue = num;
							}
						}
						else
						{
							// Without units, unparsable text is replaced at once by the last
							// value, even while typing.
							Text = CurrentValue.ToString();
						}
					}
					// Raised on every accepted Enter or focus loss, not on each keystroke.
					if (updateText)
					{
						this.RaiseValueChangedEvent();
					}
				}
				else
				{
					// Rejected text keeps the previous value. On Enter or focus loss with
					// negatives disallowed, text such as -5 is replaced by the earlier value's
					// display string and no event is raised.
					if (updateText)
					{
						DoubleValue = DoubleValue;
					}
					else
					{
						CurrentValue = DoubleValue;
					}
				}
			}
			catch (Exception err)
			{
				ExceptionHandler.Handle(err);
			}

			}

	public void Empty()
		{
				this.Text = "";
		}

		
	}
}

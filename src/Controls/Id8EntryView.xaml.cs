/*
 * A reusable MAUI view that exposes an editable text value, a placeholder and an iOS bottom-margin
 * flag as bindable properties that a page can bind to. Text binds two-way by default and passes
 * through CorrectText both in its setter and as the property's coerce step. The generate button's
 * handler fills Text from Utils.generateProjectId, and that value then flows back to the source
 * through a two-way binding.
 */
using Microsoft.Maui.Controls;
using System;
using DraraRen.Base;

namespace DraraRen.Controls
{
    public partial class Id8EntryView : ContentView
    {
        /// <summary>
        /// Coercion runs on every value set through TextProperty, including binding updates that
        /// bypass the Text setter. The change callback then raises PropertyChanged under the
        /// property name "Text".
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                propertyName: nameof(Text),
                returnType: typeof(string),
                declaringType: typeof(Id8EntryView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as Id8EntryView;
                    control?.OnPropertyChanged(nameof(Text));
                },
                coerceValue: (bindable, value) => CorrectText(value)
            );

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set
			{
				value = (string)CorrectText(value);
				SetValue(TextProperty, value);
			}
		}
		
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(
                propertyName: nameof(Placeholder),
                returnType: typeof(string),
                declaringType: typeof(Id8EntryView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as Id8EntryView;
                    control?.OnPropertyChanged(nameof(Placeholder));
                }
            );

		public string Placeholder
		{
			get => (string)GetValue(PlaceholderProperty);
			set
			{
				SetValue(PlaceholderProperty, value);
			}
		}
		
		/// <summary>
		/// This property binds one-way by default, so the view reads the flag from its source and
		/// does not push it back.
		/// </summary>
		public static readonly BindableProperty ShowAdditionalBottomMarginForIOSProperty =
            BindableProperty.Create(
                propertyName: nameof(ShowAdditionalBottomMarginForIOS),
                returnType: typeof(bool),
                declaringType: typeof(Id8EntryView),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay
            );

		public bool ShowAdditionalBottomMarginForIOS
		{
			get => (bool)GetValue(ShowAdditionalBottomMarginForIOSProperty);
			set
			{
				SetValue(ShowAdditionalBottomMarginForIOSProperty, value);
			}
		}
		
		public Id8EntryView()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Assigning through Text runs CorrectText in the setter and again in the property's coerce
		/// step before the change callback fires.
		/// </summary>
		private void GenerateClicked(object sender, EventArgs e)
		{
			Text = Utils.generateProjectId();
		}
		
		/// <summary>
		/// String values are returned through ToString, and any other value is returned as it came
		/// in.
		/// </summary>
		private static object CorrectText(object text)
		{
			if (text is string)
			{
				text = text.ToString();
			}

			return text;
        }
		
		private void EntryFocused(object sender, FocusEventArgs e)
		{
		}
		
		private void EntryUnfocused(object sender, FocusEventArgs e)
		{
		}
	}
}

/*
 * Adds to ContentPage a settable parameterless action and a boolean flag backed by a bindable
 * property; the page itself only stores both values.
 */
using System;
using Xamarin.Forms;

namespace AmbientiConfinati.Views
{
    public class CoolContentPage : ContentPage
    {
        #region Constructors

        public CoolContentPage()
        {

        }
        #endregion

        #region Properties
        public Action CustomBackButtonAction { get; set; }

        public bool EnableBackButtonOverride
        {
            get { return (bool)GetValue(EnableBackButtonOverrideProperty); }
            set { SetValue(EnableBackButtonOverrideProperty, value); }
        }
        #endregion

        #region BindableProperties

        /// <summary>
        /// Defaults to false and binds two-way, so changes set on the page flow back to a bound
        /// source.
        /// </summary>
        public static readonly BindableProperty EnableBackButtonOverrideProperty = BindableProperty.Create(nameof(EnableBackButtonOverride),
                 typeof(bool), typeof(CoolContentPage),
                  default(bool), BindingMode.TwoWay);

        #endregion
    }
}

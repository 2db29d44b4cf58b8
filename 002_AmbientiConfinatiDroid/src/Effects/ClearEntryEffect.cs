/*
 * Shows a clear icon at the end of an Android entry field while the field holds text and is
 * enabled, and empties the field when that icon is tapped. The effect sets up the native EditText
 * when it is attached, and again on every Text property change, so the icon appears and disappears
 * as the user types. The touch listener clears the text and then hides the soft keyboard.
 */
using System;
using System.ComponentModel;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AmbientiConfinati.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Views.View;

[assembly: ResolutionGroupName("AmbientiConfinati.Effects")]
[assembly: ExportEffect(typeof(ClearEntryEffect), "ClearEffect")]

namespace AmbientiConfinati.Droid.Effects
{
    public class ClearEntryEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            ConfigureControl();
        }
        protected override void OnDetached()
        {
           
        }
        void ConfigureControl()
        {
            // Get the native control
            var editText = (EditText)Control;
            // Both conditions must hold for the icon to show. Otherwise the else branch removes
            // it, and the listener then finds no end drawable and ignores taps.
            if (!string.IsNullOrEmpty(editText.Text) && editText.Enabled == true)
            {
                // The third argument is the end slot (right in left-to-right layouts), which is
                // why the listener reads index 2.
                editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.text_clear_button_bg, 0);
                editText.SetOnTouchListener(new OnDrawableTouchListener());
            }
            else
            {
                editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, 0, 0);
            }

        }
        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            // Only Text changes re-run the check, while the base call still runs for every
            // property.
            if (args.PropertyName == "Text")
                ConfigureControl();

            base.OnElementPropertyChanged(args);
        }
    }

    public class OnDrawableTouchListener : Java.Lang.Object, Android.Views.View.IOnTouchListener
    {
        
        public bool OnTouch(Android.Views.View v, MotionEvent e)
        {
           
            // Acting only on Up means the field clears when the finger lifts, not on the initial
            // press.
            if (v is EditText && e.Action == MotionEventActions.Up)
            {
                var editText = (EditText)v;

                // Index 2 is the end drawable. The touch's x within the field is compared with
                // where the icon starts (the field's width less its right padding and the icon's
                // width), so the test holds wherever the field sits on the screen.
                if (editText.GetCompoundDrawables()[2] != null && e.GetX() >=
                (editText.Width - editText.PaddingRight - editText.GetCompoundDrawables()[2].Bounds.Width()))
                {
                    editText.Text = string.Empty;
                    InputMethodManager imm = (InputMethodManager)MainApplication.ActivityContext.GetSystemService(Android.Content.Context.InputMethodService);
                    // ImplicitOnly hides the keyboard only if the user did not explicitly ask for
                    // it.
                    imm.HideSoftInputFromWindow(editText.WindowToken, HideSoftInputFlags.ImplicitOnly);
                    
                    // Returning true consumes the touch, so the EditText does not also handle it.
                    // Returning false below lets the field process the touch normally.
                    return true;
                }
            }
            return false;
        }
    }
}

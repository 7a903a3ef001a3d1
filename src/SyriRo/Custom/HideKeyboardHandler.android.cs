/*
 * Hides the Android soft keyboard when the user works with other controls in a MAUI visual tree.
 * EnableHideKeyboard walks every descendant of an element and attaches one shared handler to check
 * box and radio button changes, button clicks and entry completion. It also adds a tagged tap
 * recognizer to each Layout, so a tap on empty layout space hides the keyboard as well.
 * DisableHideKeyboard walks the tree the same way, detaches the handler and removes only the
 * tagged recognizers. Every path ends in HideKeyboard, which asks the input method service to hide
 * the keyboard for the focused window and then clears focus.
 */
using Android.Views.InputMethods;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System.Diagnostics;
using Microsoft.Maui;
using Application = Android.App.Application;

namespace DraraRen.SyriRo.Custom;

public static class HideKeyboardHandler
{
    /// <summary>
    /// The ClassId tag marks recognizers added here, so they can be found again and removed without
    /// touching recognizers added elsewhere.
    /// </summary>
    public const string TapGestureRecognizerId = "HideKeyboardAfterUse";
    
    public static void EnableHideKeyboard(IVisualTreeElement element) {
		// The new empty set is passed down through the recursion, so each visual is handled once
		// even when nested calls list descendants the parent already saw.
		InitHideKeyboardEvents(element, []);
        InitGestureEvents(element);
	}

    public static void DisableHideKeyboard(IVisualTreeElement element) {
		DeinitHideKeyboardEvents(element, []);
        DeinitGestureEvents(element);
	}

    static void InitGestureEvents(IVisualTreeElement element) {
        var layouts = 
            from visuals in element.GetVisualTreeDescendants().ToList()
            where visuals is Layout
            select visuals as Layout;
        foreach (var layout in layouts) {
            // This check keeps repeated EnableHideKeyboard calls from stacking several recognizers
            // on the same layout.
            if (!HasTapGestureEvent(layout)) {
                var tap = new TapGestureRecognizer { ClassId = TapGestureRecognizerId };
                tap.Tapped += EventForKeyboardHiding;
                layout.GestureRecognizers.Add(tap);
            }
        }
    }

    static void DeinitGestureEvents(IVisualTreeElement element) {
        var layouts = 
            from visuals in element.GetVisualTreeDescendants().ToList()
            where visuals is Layout
            select visuals as Layout;
        foreach (var layout in layouts) {
            // ToList copies the recognizer list, so removing items inside the loop does not change
            // the collection being enumerated.
            foreach (var gesture in layout.GestureRecognizers.ToList()) {
                if (gesture is TapGestureRecognizer tap && tap.ClassId == TapGestureRecognizerId) {
                    layout.GestureRecognizers.Remove(gesture);
                }
            }
        }
    }

    static bool HasTapGestureEvent(Layout layout) {
        foreach (var gesture in layout.GestureRecognizers) {
            if (gesture is TapGestureRecognizer tap && tap.ClassId == TapGestureRecognizerId) {
                return true;
            }
        }
        return false;
    }

    static void InitHideKeyboardEvents(IVisualTreeElement element, HashSet<IVisualTreeElement> elementSet) {
        var descendants = element.GetVisualTreeDescendants().ToList();
        foreach (var visual in descendants) {
            // Without this skip, the recursive call below would process the same subtrees again
            // for every ancestor that lists them.
            if(elementSet.Contains(visual)) continue;
            elementSet.Add(visual);
            if (visual is not null) InitHideKeyboardEvents(visual, elementSet);
            if (visual is CheckBox checkBox) {
                // Removing the handler before adding it leaves exactly one subscription after
                // repeated Enable calls, because removing a handler that is not attached does
                // nothing.
                checkBox.CheckedChanged -= EventForKeyboardHiding;
                checkBox.CheckedChanged += EventForKeyboardHiding;
            }
            if (visual is RadioButton radioButton) {
                radioButton.CheckedChanged -= EventForKeyboardHiding;
                radioButton.CheckedChanged += EventForKeyboardHiding;
            }
            if (visual is Button button) {
                button.Clicked -= EventForKeyboardHiding;
                button.Clicked += EventForKeyboardHiding;
            }
            if (visual is Entry entry) {
                entry.Completed -= EventForKeyboardHiding;
                entry.Completed += EventForKeyboardHiding;
            }
        }
    }

    static void DeinitHideKeyboardEvents(IVisualTreeElement element, HashSet<IVisualTreeElement> elementSet) {
        var descendants = element.GetVisualTreeDescendants().ToList();
        foreach (var visual in descendants) {
            if (elementSet.Contains(visual)) continue;
            elementSet.Add(visual);
            // This recursion follows the same pattern as the one used to attach the handlers, so
            // it reaches the same visuals.
            if (visual is not null) DeinitHideKeyboardEvents(visual, elementSet);
            if (visual is CheckBox checkBox) checkBox.CheckedChanged -= EventForKeyboardHiding;
            if (visual is RadioButton radioButton) radioButton.CheckedChanged -= EventForKeyboardHiding;
            if (visual is Button button) button.Clicked -= EventForKeyboardHiding;
            if (visual is Entry entry) entry.Completed -= EventForKeyboardHiding;
        }
    }

    /// <summary>
    /// One method serves every event; its (object?, EventArgs) signature fits the Tapped, Clicked,
    /// Completed and CheckedChanged delegates through delegate variance.
    /// </summary>
    static void EventForKeyboardHiding(object? sender, EventArgs e) {
        HideKeyboard();
    }

    public static void HideKeyboard() {
        try {
            var context = Application.Context;
            if (context.GetSystemService(Android.Content.Context.InputMethodService) is InputMethodManager inputMethodManager) {
                var activity = (Android.App.Activity)Platform.CurrentActivity!;
                // The window token of the focused view tells the input method manager which
                // window's keyboard to hide.
                var token = activity.CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                activity.Window.DecorView.ClearFocus();
            }
        } catch (Exception exception) {
        }
    }
}

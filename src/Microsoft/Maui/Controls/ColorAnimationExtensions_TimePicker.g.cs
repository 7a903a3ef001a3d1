namespace Microsoft.Maui.Controls;

using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Core.Extensions;
using System;

#nullable enable

[GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "1.0.0.0")]
[ExcludeFromCodeCoverage]
internal static class ColorAnimationExtensions_TimePicker
{
	public static Task<bool> TextColorTo(this TimePicker element, Microsoft.Maui.Graphics.Color color, uint rate = 16, uint length = 250, Easing? easing = null, CancellationToken token = default)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle) 
		{ 
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}
		if (element.TextColor is null)
		{ 
			element.TextColor = Colors.Transparent; 
		} 

		var animationCompletionSource = new TaskCompletionSource<bool>();
		try
		{
			var animation = new Animation();
			animation.Add(0, 1, AnimateRed(element, color.Red));
			animation.Add(0, 1, AnimateGreen(element, color.Green));
			animation.Add(0, 1, AnimateBlue(element, color.Blue));
			animation.Add(0, 1, AnimateAlpha(element, color.Alpha));
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) => animationCompletionSource.SetResult(true));
		}
		catch (ArgumentException ex)
		{
			Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_TimePicker).FullName}: {ex.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task.WaitAsync(token);
	}
	internal static Animation AnimateRed(TimePicker element, float targetRed)
	{
		#pragma warning restore CS0162
		return new Animation(v => element.TextColor = CommunityToolkit.Maui.Core.Extensions.ColorConversionExtensions.WithRed(element.TextColor, v), element.TextColor.Red, targetRed);
	}

	internal static Animation AnimateGreen(TimePicker element, float targetGreen)
	{
		#pragma warning restore CS0162
		return new Animation(v => element.TextColor = CommunityToolkit.Maui.Core.Extensions.ColorConversionExtensions.WithGreen(element.TextColor, v), element.TextColor.Green, targetGreen);
	}

	internal static Animation AnimateBlue(TimePicker element, float targetBlue)
	{
		#pragma warning restore CS0162
		return new Animation(v => element.TextColor = CommunityToolkit.Maui.Core.Extensions.ColorConversionExtensions.WithBlue(element.TextColor, v), element.TextColor.Blue, targetBlue);
	}

	internal static Animation AnimateAlpha(TimePicker element, float targetAlpha)
	{
		#pragma warning restore CS0162
		return new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
	}
}
#nullable restore

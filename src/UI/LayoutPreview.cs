/*
 * Draws a small diagram of a LayoutPreset. Both dependency properties are registered with
 * AffectsRender, so changing Preset or Gap redraws the control. OnRender insets a frame by 2
 * units, asks Layouts.ComputeZones for the zones inside it, and fills each zone with a translucent
 * accent tint.
 */
using System;
using System.Windows;
using System.Windows.Media;
using EasyPane.Core;

namespace EasyPane.UI;

/// <summary>Mini diagram of a layout preset drawn with WPF geometry.</summary>
public sealed class LayoutPreview : FrameworkElement
{
    public static readonly DependencyProperty PresetProperty =
        DependencyProperty.Register("Preset", typeof(LayoutPreset), typeof(LayoutPreview),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty GapProperty =
        DependencyProperty.Register("Gap", typeof(double), typeof(LayoutPreview),
            new FrameworkPropertyMetadata(4.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public LayoutPreset? Preset { get => (LayoutPreset?)GetValue(PresetProperty); set => SetValue(PresetProperty, value); }
    public double Gap { get => (double)GetValue(GapProperty); set => SetValue(GapProperty, value); }

    /// <summary>
    /// Always requests 100 by 60 whatever space is offered.
    /// </summary>
    protected override Size MeasureOverride(Size available) => new Size(100, 60);

    protected override void OnRender(DrawingContext dc)
    {
        var preset = Preset;
        // Skips drawing with no preset or when too small for the 2-unit padding to leave a usable
        // area.
        if (preset == null || ActualWidth < 8 || ActualHeight < 8) return;

        var rule = (Brush)TryFindResource("RuleBrush");
        var accent = (Brush)TryFindResource("AccentBrush");

        double pad = 2;
        // For a 100 by 60 control this gives the rect (2, 2, 96, 56).
        var inner = new Rect(pad, pad, ActualWidth - pad * 2, ActualHeight - pad * 2);
        var zones = Layouts.ComputeZones(inner, preset, Gap);

        // Outer frame
        dc.DrawRoundedRectangle(null, new Pen(rule, 1), inner, 3, 3);

        foreach (var z in zones)
        {
            // Casting assumes AccentBrush is a SolidColorBrush; new brushes are built so the
            // shared resource's opacity is untouched.
            var fill = new SolidColorBrush(((SolidColorBrush)accent).Color) { Opacity = 0.13 };
            if (fill.CanFreeze) fill.Freeze();
            var stroke = new SolidColorBrush(((SolidColorBrush)accent).Color) { Opacity = 0.55 };
            if (stroke.CanFreeze) stroke.Freeze();
            // The half-unit offset and 1-unit shrink keep the 1-unit stroke inside the zone;
            // Math.Max stops tiny zones from reaching zero size.
            var r = new Rect(z.X + 0.5, z.Y + 0.5, Math.Max(1, z.Width - 1), Math.Max(1, z.Height - 1));
            dc.DrawRoundedRectangle(fill, new Pen(stroke, 1), r, 2, 2);
        }
    }
}

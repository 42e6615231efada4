/*
 * Animates a page's content in and out by walking its logical tree. Buttons with content, text
 * blocks and images get a staggered scale, upward slide and fade, while sibling subtrees holding
 * none of these are faded as one unit. PlayEnter takes moving elements from enlarged, raised and
 * transparent to rest, and PlayExit runs the reverse and raises a callback when the
 * latest-starting element finishes. Each moving element keeps one scale-then-translate group in an
 * attached property, so repeated calls reuse it, and Stop cancels every animation and restores
 * resting values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZenroLia.Framework;

public static class PageTransitionAnimation
{
    /// <summary>
    /// Scale of the hidden state; with the centered origin set in EnsureTransform the element grows
    /// about its middle.
    /// </summary>
    private const double InitialScale = 1.35;
    /// <summary>
    /// Negative Y shifts the hidden element upward, in device-independent pixels.
    /// </summary>
    private const double InitialOffsetY = -48d;
    /// <summary>
    /// With ten sequential targets the last one starts at 9 × 25 = 225 ms and finishes at 625 ms.
    /// </summary>
    private static readonly TimeSpan EnterStagger = TimeSpan.FromMilliseconds(25);
    private static readonly TimeSpan EnterDuration = TimeSpan.FromMilliseconds(400);
    /// <summary>
    /// With ten targets the last exit starts at 108 ms and ends at 358 ms.
    /// </summary>
    private static readonly TimeSpan ExitStagger = TimeSpan.FromMilliseconds(12);
    private static readonly TimeSpan ExitDuration = TimeSpan.FromMilliseconds(250);
    /// <summary>
    /// Holds the TransformGroup built by EnsureTransform so later calls find the same scale and
    /// translate instead of stacking new ones.
    /// </summary>
    private static readonly DependencyProperty TransformCacheProperty =
        DependencyProperty.RegisterAttached(
            "TransformCache",
            typeof(TransformGroup),
            typeof(PageTransitionAnimation),
            new PropertyMetadata(null));

    /// <summary>
    /// Moving targets start on the stagger schedule; fade targets all start at once. Nothing
    /// happens when the tree holds no targets.
    /// </summary>
    public static void PlayEnter(UIElement root, StaggerOrder order = StaggerOrder.Sequential)
    {
        var (targets, fadeTargets) = CollectTargets(root);
        if (targets.Count == 0 && fadeTargets.Count == 0)
        {
            return;
        }

        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        if (targets.Count > 0)
        {
            var schedule = BuildSchedule(targets.Count, EnterStagger, order);
            for (var index = 0; index < targets.Count; index++)
            {
                AnimateEnter(targets[index], schedule[index], ease);
            }
        }

        foreach (var target in fadeTargets)
        {
            AnimateFade(target, TimeSpan.Zero, EnterDuration, 0, 1, ease, null);
        }
    }

    /// <summary>
    /// Returns false after invoking the callback synchronously when there is nothing to animate;
    /// returns true when the callback will instead come from an animation's Completed event.
    /// </summary>
    public static bool PlayExit(UIElement root, StaggerOrder order = StaggerOrder.Sequential, Action? onCompleted = null)
    {
        var (targets, fadeTargets) = CollectTargets(root);
        if (targets.Count == 0 && fadeTargets.Count == 0)
        {
            onCompleted?.Invoke();
            return false;
        }

        var ease = new CubicEase { EasingMode = EasingMode.EaseIn };
        // Page end must wait for the last visible movement even for skewed seeds.
        Action? fadeCompleted = null;
        if (targets.Count == 0)
        {
            fadeCompleted = onCompleted;
            onCompleted = null;
        }

        if (targets.Count > 0)
        {
            var schedule = BuildSchedule(targets.Count, ExitStagger, order);
            // In random order the highest rank can sit at any index, so this scan finds the latest
            // start. Example: schedule [24, 0, 12] ms gives last = 0.
            var last = 0;
            for (var index = 1; index < schedule.Length; index++)
            {
                if (schedule[index] > schedule[last])
                {
                    last = index;
                }
            }

            for (var index = 0; index < targets.Count; index++)
            {
                AnimateExit(targets[index], schedule[index], ease, index == last ? onCompleted : null);
            }
        }

        for (var index = 0; index < fadeTargets.Count; index++)
        {
            AnimateFade(fadeTargets[index], TimeSpan.Zero, ExitDuration, 1, 0, ease, index == 0 ? fadeCompleted : null);
        }

        return true;
    }

    /// <summary>
    /// Passing null to BeginAnimation drops each running animation so the local values set after it
    /// show. Only elements found by the current walk are reset, and moving ones get a transform
    /// attached if they had none.
    /// </summary>
    public static void Stop(UIElement root)
    {
        var (targets, fadeTargets) = CollectTargets(root);
        foreach (var target in targets)
        {
            var (scale, move) = EnsureTransform(target);
            target.BeginAnimation(UIElement.OpacityProperty, null);
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            move.BeginAnimation(TranslateTransform.YProperty, null);
            target.Opacity = 1;
            scale.ScaleX = 1;
            scale.ScaleY = 1;
            move.Y = 0;
        }

        foreach (var target in fadeTargets)
        {
            target.BeginAnimation(UIElement.OpacityProperty, null);
            target.Opacity = 1;
        }
    }

    /// <summary>
    /// Running animations are removed first because an active animation overrides the local value.
    /// The local values are then set to the hidden state, so the element stays invisible during its
    /// beginTime delay.
    /// </summary>
    private static void AnimateEnter(UIElement element, TimeSpan beginTime, IEasingFunction ease)
    {
        var (scale, move) = EnsureTransform(element);
        element.BeginAnimation(UIElement.OpacityProperty, null);
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
        move.BeginAnimation(TranslateTransform.YProperty, null);
        element.Opacity = 0;
        scale.ScaleX = InitialScale;
        scale.ScaleY = InitialScale;
        move.Y = InitialOffsetY;

        // All four animations share start and duration, so scale, slide and fade move together.
        scale.BeginAnimation(
            ScaleTransform.ScaleXProperty,
            CreateAnimation(InitialScale, 1, beginTime, EnterDuration, ease));
        scale.BeginAnimation(
            ScaleTransform.ScaleYProperty,
            CreateAnimation(InitialScale, 1, beginTime, EnterDuration, ease));
        move.BeginAnimation(
            TranslateTransform.YProperty,
            CreateAnimation(InitialOffsetY, 0, beginTime, EnterDuration, ease));
        element.BeginAnimation(
            UIElement.OpacityProperty,
            CreateAnimation(0, 1, beginTime, EnterDuration, ease));
    }

    /// <summary>
    /// Mirror of AnimateEnter, resetting to rest and then animating to the hidden state. The
    /// default HoldEnd fill keeps elements hidden after finishing until Stop or PlayEnter replaces
    /// the animations.
    /// </summary>
    private static void AnimateExit(UIElement element, TimeSpan beginTime, IEasingFunction ease, Action? onCompleted)
    {
        var (scale, move) = EnsureTransform(element);
        element.BeginAnimation(UIElement.OpacityProperty, null);
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
        move.BeginAnimation(TranslateTransform.YProperty, null);
        element.Opacity = 1;
        scale.ScaleX = 1;
        scale.ScaleY = 1;
        move.Y = 0;

        scale.BeginAnimation(
            ScaleTransform.ScaleXProperty,
            CreateAnimation(1, InitialScale, beginTime, ExitDuration, ease));
        scale.BeginAnimation(
            ScaleTransform.ScaleYProperty,
            CreateAnimation(1, InitialScale, beginTime, ExitDuration, ease));
        move.BeginAnimation(
            TranslateTransform.YProperty,
            CreateAnimation(0, InitialOffsetY, beginTime, ExitDuration, ease));

        // Only opacity carries the callback, since the other three animations end at the same
        // moment.
        var opacity = CreateAnimation(1, 0, beginTime, ExitDuration, ease);
        if (onCompleted is not null)
        {
            opacity.Completed += (_, _) => onCompleted();
        }

        element.BeginAnimation(UIElement.OpacityProperty, opacity);
    }

    private static void AnimateFade(
        UIElement element,
        TimeSpan beginTime,
        TimeSpan duration,
        double from,
        double to,
        IEasingFunction ease,
        Action? onCompleted)
    {
        element.BeginAnimation(UIElement.OpacityProperty, null);
        // Setting the base value to from holds the start value even before a delayed begin.
        element.Opacity = from;
        var animation = CreateAnimation(from, to, beginTime, duration, ease);
        if (onCompleted is not null)
        {
            animation.Completed += (_, _) => onCompleted();
        }

        element.BeginAnimation(UIElement.OpacityProperty, animation);
    }

    /// <summary>
    /// Each element gets a rank, and its start is rank × stagger. Sequential keeps index order;
    /// Random shuffles the ranks into a permutation, so starts remain distinct multiples. Example:
    /// count 3, stagger 25 ms, ranks [2, 0, 1] gives [50, 0, 25] ms.
    /// </summary>
    private static TimeSpan[] BuildSchedule(int count, TimeSpan stagger, StaggerOrder order)
    {
        var ranks = new int[count];
        for (var index = 0; index < count; index++)
        {
            ranks[index] = index;
        }

        if (order == StaggerOrder.Random)
        {
            var random = Random.Shared;
            for (var index = count - 1; index > 0; index--)
            {
                // Swaps with a random position in 0..index inclusive.
                var swapIndex = random.Next(index + 1);
                (ranks[index], ranks[swapIndex]) = (ranks[swapIndex], ranks[index]);
            }
        }

        var schedule = new TimeSpan[count];
        for (var index = 0; index < count; index++)
        {
            // Multiplying ticks keeps the arithmetic in integers.
            schedule[index] = TimeSpan.FromTicks(stagger.Ticks * ranks[index]);
        }

        return schedule;
    }

    private static (List<UIElement> Moves, List<UIElement> Fades) CollectTargets(UIElement root)
    {
        var moves = new List<UIElement>();
        var fades = new List<UIElement>();
        CollectTargets(root, moves, fades);
        return (moves, fades);
    }

    /// <summary>
    /// Returns whether the subtree holds a moving element. Buttons with content and all text blocks
    /// and images move and are not descended into; buttons without content are skipped entirely.
    /// The root itself is never a target, and children that are not dependency objects, such as
    /// plain strings, are ignored.
    /// </summary>
    private static bool CollectTargets(
        DependencyObject node,
        List<UIElement> moves,
        List<UIElement> fades)
    {
        var hasMove = false;
        foreach (var child in LogicalTreeHelper.GetChildren(node))
        {
            if (child is ButtonBase button)
            {
                if (button.Content is not null)
                {
                    moves.Add(button);
                    hasMove = true;
                }
                continue;
            }

            if (child is TextBlock or Image)
            {
                moves.Add((UIElement)child);
                hasMove = true;
                continue;
            }

            if (child is DependencyObject logicalChild)
            {
                // Fades are gathered locally so they count only when this child's subtree moves.
                // Example: a panel holding a text block and a rectangle keeps the rectangle as a
                // fade, while a border holding only a rectangle is faded whole as one element.
                var localFades = new List<UIElement>();
                if (CollectTargets(logicalChild, moves, localFades))
                {
                    hasMove = true;
                    fades.AddRange(localFades);
                }
                else if (logicalChild is UIElement fadeTarget)
                {
                    fades.Add(fadeTarget);
                }
            }
        }

        return hasMove;
    }

    /// <summary>
    /// Explicit From makes each run start from the given value rather than the current animated
    /// one.
    /// </summary>
    private static DoubleAnimation CreateAnimation(
        double from,
        double to,
        TimeSpan beginTime,
        TimeSpan duration,
        IEasingFunction ease) =>
        new()
        {
            From = from,
            To = to,
            BeginTime = beginTime,
            Duration = duration,
            EasingFunction = ease
        };

    /// <summary>
    /// The cached group is read back by position, so its children must stay scale then translate.
    /// Scaling first keeps the vertical offset unscaled. The first call replaces any existing
    /// RenderTransform on the element.
    /// </summary>
    private static (ScaleTransform, TranslateTransform) EnsureTransform(UIElement element)
    {
        if (element.GetValue(TransformCacheProperty) is TransformGroup cached)
        {
            return ((ScaleTransform)cached.Children[0], (TranslateTransform)cached.Children[1]);
        }

        var scale = new ScaleTransform();
        var move = new TranslateTransform();
        var group = new TransformGroup();
        group.Children.Add(scale);
        group.Children.Add(move);
        element.RenderTransformOrigin = new Point(0.5, 0.5);
        element.RenderTransform = group;
        element.SetValue(TransformCacheProperty, group);
        return (scale, move);
    }
}

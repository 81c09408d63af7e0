using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.UI.ViewModels;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    private partial class XamlClosure_2
    {
        public static object Build_11(IServiceProvider serviceProvider)
        {
            CompiledAvaloniaXaml.XamlIlContext.Context<MainView> context = CreateContext(serviceProvider);

            // The card becomes the intermediate root and parent before its child panel is created,
            // and every PushParent below is matched by a PopParent in reverse order before
            // EndInit.
            var card = new Border();
            context.IntermediateRoot = card;
            ((ISupportInitialize)card).BeginInit();
            context.PushParent(card);
            card.Padding = new Thickness(10, 10, 10, 10);
            card.Margin = new Thickness(0, 0, 0, 10);
            card.CornerRadius = new CornerRadius(14, 14, 14, 14);
            // Opaque light fill; the leading FF byte is full alpha.
            card.Background = new ImmutableSolidColorBrush(0xFFEEF3F7);

            var details = new StackPanel();
            ((ISupportInitialize)details).BeginInit();
            card.Child = details;
            context.PushParent(details);
            details.Spacing = 4;

            // Order of these calls sets display order: title, four detail lines at 0.72 opacity,
            // the wrapped description, then the timestamp.
            AddBoundText(context, details, CompiledAvaloniaXaml.XamlIlHelpers.cbj(),
                text => text.FontWeight = FontWeight.SemiBold);
            AddBoundText(context, details, CompiledAvaloniaXaml.XamlIlHelpers.cbm(),
                text => text.Opacity = 0.72);
            AddBoundText(context, details, CompiledAvaloniaXaml.XamlIlHelpers.cbp(),
                text => text.Opacity = 0.72);
            AddBoundText(context, details, CompiledAvaloniaXaml.XamlIlHelpers.cbs(),
                text => text.Opacity = 0.72);
            AddBoundText(context, details, CompiledAvaloniaXaml.XamlIlHelpers.cbv(),
                text => text.Opacity = 0.72);
            AddBoundText(context, details, CompiledAvaloniaXaml.XamlIlHelpers.cby(),
                text =>
                {
                    text.Opacity = 0.62;
                    text.TextWrapping = TextWrapping.Wrap;
                });
            // The "g" format gives a short date and time in the current culture.
            AddBoundText(context, details, CompiledAvaloniaXaml.XamlIlHelpers.ccb(),
                text => text.Opacity = 0.55, "Last seen: {0:g}");

            context.PopParent();
            ((ISupportInitialize)details).EndInit();
            context.PopParent();
            ((ISupportInitialize)card).EndInit();
            return card;
        }

        /// <summary>
        /// Adds one TextBlock to the panel and binds its Text to the given property; the block is
        /// added before configuring and binding so it already has a parent while the binding is
        /// provided.
        /// </summary>
        private static void AddBoundText(
            CompiledAvaloniaXaml.XamlIlContext.Context<MainView> context,
            StackPanel panel,
            IPropertyInfo property,
            Action<TextBlock> configure,
            string? stringFormat = null)
        {
            var textBlock = new TextBlock();
            ((ISupportInitialize)textBlock).BeginInit();
            panel.Children.Add(textBlock);
            context.PushParent(textBlock);
            configure(textBlock);

            var binding = new CompiledBindingExtension(
                new CompiledBindingPathBuilder(1)
                    .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
            // Only the timestamp line passes a format; other lines keep the binding's default
            // conversion.
            if (stringFormat != null)
            {
                binding.StringFormat = stringFormat;
            }

            // ProvideValue reads the target property from the context, so it is set to
            // TextProperty only for this call and cleared afterwards so later providers don't see
            // a stale target.
            context.ProvideTargetProperty = TextBlock.TextProperty;
            CompiledBindingExtension provided = binding.ProvideValue(context);
            context.ProvideTargetProperty = null;
            textBlock.Bind(TextBlock.TextProperty, provided, null);

            context.PopParent();
            ((ISupportInitialize)textBlock).EndInit();
        }
    }
}

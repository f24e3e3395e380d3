/*
 * Defines a templated banner whose title, message and link are bindable content values. It
 * implements ICommandSource so that an element in its template can invoke the command. The control
 * holds no logic of its own: its look, and which part triggers Command, come from the default
 * style it is keyed to. CommandTarget always points back at the banner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// Registration banner control to alert user to register their product.
    /// Registration banner consists of Message, Link, Title, and Command.
    /// </summary> 
    public class RegistrationBanner : Control, ICommandSource
    {
        /// <summary>
        /// The title property
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(RegistrationBanner), new PropertyMetadata(null));

        /// <summary>
        /// The message property
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(object), typeof(RegistrationBanner), new PropertyMetadata(null));

        /// <summary>
        /// The link property
        /// </summary>
        public static readonly DependencyProperty LinkProperty = DependencyProperty.Register("Link", typeof(object), typeof(RegistrationBanner), new PropertyMetadata(null));

        /// <summary>
        /// The command property
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(RegistrationBanner), new PropertyMetadata(null));

        /// <summary>
        /// Initializes static members of the <see cref="RegistrationBanner"/> class.
        /// </summary>
        static RegistrationBanner()
        {
            // Makes WPF look up the default style keyed by this type. The banner renders only if a
            // matching style with a template is present in the theme resources.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RegistrationBanner), new FrameworkPropertyMetadata(typeof(RegistrationBanner)));
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public object Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public object Link
        {
            get { return (string)GetValue(LinkProperty); }
            set { SetValue(LinkProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public object Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the link command.
        /// </summary>
        /// <value>The command.</value>
        public ICommand Command
        {
            // Registered as a dependency property with a null default, so it can be bound from a
            // view model. The same holds for Title, Message and Link.
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command parameter.
        /// </summary>
        /// <value>The command parameter.</value>
        public object CommandParameter { get; set; }
        
        /// <summary>
        /// Gets the target of the link command.
        /// </summary>
        /// <value>The command target.</value>
        public IInputElement CommandTarget
        {
            // Returns the banner itself, so a routed command raised from it starts routing at this
            // control. CommandParameter, by contrast, is a plain CLR property and cannot be the
            // target of a binding.
            get { return this; }
        }
    }
}

// Stand-in for Xamarin.Forms.Platform.Android's renderers: each element of the page tree gets the
// renderer registered for it, a native view that keeps the element and the state it is given.
using System;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Views;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Widget.FrameLayout, IVisualElementRenderer, IEffectControlProvider
        where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        public ViewGroup ViewGroup => this;

        /// <summary>The native view effects attach to.</summary>
        protected virtual AView ControlView => this;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                oldElement.FocusChangeRequested -= OnFocusChangeRequested;
            }
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            Element.FocusChangeRequested += OnFocusChangeRequested;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
            element.EffectControlProvider = this;
        }

        /// <summary>One view has the focus at a time; focusing another takes it away.</summary>
        static VisualElement focused;

        /// <summary>
        /// No native view takes focus: IsFocused is set directly and a static field tracks the
        /// single focused element, whereas the real renderer asks the Android view for focus.
        /// </summary>
        void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus && focused != null && focused != element)
            {
                ((IVisualElementController)focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
            focused = e.Focus ? element : (focused == element ? null : focused);
            ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
            e.Result = true;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            ElementChanged?.Invoke(this, e);
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(ControlView);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
            }
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected override AView ControlView => (AView)Control ?? this;

        protected virtual TNativeView CreateNativeControl() => default(TNativeView);

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                var control = CreateNativeControl();
                if (control != null)
                {
                    SetNativeControl(control);
                }
            }
            base.OnElementChanged(e);
        }
    }

    /// <summary>The renderer of every element that registers none of its own.</summary>
    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context)
        {
        }
    }

    public class SearchBarRenderer : ViewRenderer<SearchBar, AView>
    {
        public SearchBarRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The native control is a plain Android View rather than the search view the real renderer
        /// uses, so text and search actions never reach it.
        /// </summary>
        protected override AView CreateNativeControl() => new AView(Context);
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
    }

    public static class ResourceManager
    {
        static Type drawableClass;

        /// <summary>
        /// The id of the app's drawable of that name (extension dropped, lower case, '-' read as
        /// '_'), or 0 when it has none.
        /// </summary>
        public static int GetDrawableId(Context context, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            var field = DrawableClass?.GetField(System.IO.Path.GetFileNameWithoutExtension(name).ToLowerInvariant().Replace('-', '_'));
            return field == null ? 0 : (int)field.GetValue(null);
        }

        /// <summary>The name of the app's drawable with that id.</summary>
        public static string GetDrawableName(int id) =>
            DrawableClass?.GetFields().FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;

        /// <summary>The app's Resource.Drawable class, from the assembly holding the app's Resource class.</summary>
        static Type DrawableClass => drawableClass ?? (drawableClass = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a != typeof(AView).Assembly)
            .Select(a => a.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Drawable") != null))
            .FirstOrDefault(t => t != null)?.GetNestedType("Drawable"));
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class ButtonRenderer : ViewRenderer<Button, AView>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The native control is a plain Android View rather than a button as in the real renderer,
        /// so text and taps never reach it.
        /// </summary>
        protected override AView CreateNativeControl() => new AView(Context);
    }

    /// <summary>
    /// Shows the navigation page's pages under a toolbar: the toolbar and a page renderer per
    /// shown page are its children.
    /// </summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && ChildCount == 0)
            {
                AddView(new global::AndroidX.AppCompat.Widget.Toolbar(Context));
            }
        }
    }
}

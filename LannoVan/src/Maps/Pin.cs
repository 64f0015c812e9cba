using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.Maps
{
    /// <summary>
    /// Bindable map pin with a label and a two-way bindable position. Equality requires the same
    /// runtime type, an equal label and an equal position, and the == and != operators follow the
    /// same rules.
    /// </summary>
    public class Pin : BindableObject
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position), BindingMode.TwoWay);

        private string _label;

        public virtual string Label
        {
            get { return _label; }
            set
            {
                // An unchanged value raises no PropertyChanged.
                if (_label == value)
                    return;

                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        public virtual Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        internal object Id { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type match, so a LocationPin never equals a plain Pin with the same label and
            // position.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Pin)obj);
        }

        public override int GetHashCode()
        {
            // A null label contributes 0; multiplying by 397 mixes the label hash before it is
            // XORed with the position hash.
            return ((Label != null ? Label.GetHashCode() : 0) * 397) ^ Position.GetHashCode();
        }

        public static bool operator ==(Pin left, Pin right)
        {
            // Resolves to object.Equals(object, object), which handles nulls and then calls the
            // overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(Pin left, Pin right)
        {
            return !Equals(left, right);
        }

        private bool Equals(Pin other)
        {
            return string.Equals(Label, other.Label) && Equals(Position, other.Position);
        }
    }
}

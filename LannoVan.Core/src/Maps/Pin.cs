/*
 * A bindable map pin whose equality and hash are based on its label and position together.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.Core.Maps
{
    public class Pin : BindableObject
    {
        /// <summary>
        /// Position is a bindable property and notifies through SetValue, while Label is a plain
        /// field that raises PropertyChanged by hand.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public virtual String Label
        {
            get
            {
                return _label;
            }
            set
            {
                // Assigning the same string raises no PropertyChanged.
                if (_label == value)
                    return;
                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        String _label;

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

            // Pins of different runtime types never compare equal, even with matching label and
            // position.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Pin)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null label hashes as 0, so the result is then 0*397 ^ Position's hash, which
                // is just Position's hash; unchecked lets the multiply wrap on overflow.
                int hashCode = Label != null ? Label.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ Position.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// object.Equals returns true when both sides are null and false when only one is;
        /// otherwise it calls the overridden Equals.
        /// </summary>
        public static bool operator ==(Pin left, Pin right)
        {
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

        public Pin()
        {
        }
    }
}

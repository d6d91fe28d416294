using System.ComponentModel;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.ViewModels
{
	public abstract class OperatorControlBaseVM : BaseLocalizedVM, INotifyPropertyChanged
	{
		protected OperatorControlBaseVM()
		{

		}

        /// <summary>
        /// Obtient une valeur qui spécifie si les données saisies par l'utilisateur sont valides.
        /// </summary>
        public abstract bool IsValid { get; }

        /// <summary>
        /// The explicit interface event forwards to the base class event. Subscribers through the
        /// interface and through the base class share one event.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
    }
}

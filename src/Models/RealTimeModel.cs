/*
 * Bindable X/Y pair of doubles whose setters go through the base SetProperty so bindings see every
 * change.
 */
using LANLETIA.ViewModels;

namespace LANLETIA.Models
{
    public class RealTimeModel : ViewModelBase
    {
        private double _x;
        private double _y;

        public double X
        {
            get => _x;
            set => SetProperty(ref _x, value);
        }
        public double Y
        {
            get => _y;
            set => SetProperty(ref _y, value);
        }
    }
}

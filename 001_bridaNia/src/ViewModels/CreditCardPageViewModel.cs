/*
 * Holds the card number, CVV and expiration date text for a card page and raises PropertyChanged
 * when one of them changes. Each setter compares the incoming string with the stored one and
 * returns early on a match, so bindings get no event for an unchanged value. The class also
 * carries the PropertyChanged library's AddINotifyPropertyChangedInterface attribute.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PropertyChanged;

namespace bridaNia.ViewModels
{
    [AddINotifyPropertyChangedInterface]
    public class CreditCardPageViewModel : INotifyPropertyChanged
    {
        private string _CardNumber;
        private string _CardCvv;
        private string _CardExpirationDate;

        public string CardNumber
        {
            get => _CardNumber;
            set
            {
                {
                    // string.Equals treats two nulls as equal, so assigning null to a field that
                    // is still null raises nothing.
                    if (string.Equals(_CardNumber, value))
                    {
                        return;
                    }
                    _CardNumber = value;
                    OnPropertyChanged(nameof(CardNumber));
                }
            }
        }

        public string CardCvv
        {
            get => _CardCvv;
            set
            {
                {
                    if (string.Equals(_CardCvv, value))
                    {
                        return;
                    }
                    _CardCvv = value;
                    OnPropertyChanged(nameof(CardCvv));
                }
            }
        }

        public string CardExpirationDate
        {
            get => _CardExpirationDate;
            set
            {
                {
                    if (string.Equals(_CardExpirationDate, value))
                    {
                        return;
                    }
                    _CardExpirationDate = value;
                    OnPropertyChanged(nameof(CardExpirationDate));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CreditCardPageViewModel()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call means that with no subscribers nothing happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Item model for a feature list: a title, a symbol, an optional functionality kind and the page
 * type to open. LoadStatus and IsLoadError raise PropertyChanged so bound views update.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using System.ComponentModel;

namespace was.droidtransfer.features
{
    public class FeatureListViewItemData : INotifyPropertyChanged
    {
        EFeatureLoadStatus _loadStatus;
        public EFeatureLoadStatus LoadStatus
        {
            get { return _loadStatus; }
            set
            {
                _loadStatus = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged(nameof(LoadStatus));
            }
        }

        public string FeatureTitle { get; set; }
        /// <summary>
        /// Nullable. The parameterless constructor leaves it null, while the four-argument
        /// constructor always fills it.
        /// </summary>
        public EDeviceFunctionality? FeatureType { get; set; }
        public Symbol Symbol { get; set; }
        bool _isLoadError;
        public bool IsLoadError
        {
            get { return _isLoadError; }
            set
            {
                _isLoadError = value;
                OnPropertyChanged(nameof(IsLoadError));
            }
        }
        public Type FeaturePageType { get; set; }


        public FeatureListViewItemData() { }
        public FeatureListViewItemData(string title, EDeviceFunctionality featureType, Symbol symbol, Type featurePageType)
        {
            FeatureTitle = title;
            FeatureType = featureType;
            Symbol = symbol;
            FeaturePageType = featurePageType;
        }

        /// <summary>
        /// Only LoadStatus and IsLoadError call this. Later changes to the other properties reach
        /// no bound view.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}

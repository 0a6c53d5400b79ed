/*
 * Supplies the column-type choices for the add-column popup: three TypeModel entries with fixed
 * codes TEXT, NUMERIC and DATE, whose display names come from the localized AppResources strings.
 * SelectedColumn holds the popup's current choice and starts as an empty model.
 */
using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using System.Collections.Generic;

namespace BarcodeScanner.ViewModels
{
    public class BarcodeAddColumnsPopupViewModel : ViewModelBase
    {
        private ObservableRangeCollection<TypeModel> _columnType = new ObservableRangeCollection<TypeModel>();
        public ObservableRangeCollection<TypeModel> ColumnType
        {
            get => _columnType;
            set => SetProperty(ref _columnType, value);
        }
        public BarcodeAddColumnsPopupViewModel()
        {
            // The names are read once at construction, so a later language change only shows up in
            // a newly created view model.
            var Text = new TranslateExtension();
            Text.Text = AppResources.Text;
            var Numeric = new TranslateExtension();
            Numeric.Text = AppResources.Numeric;
            var Date = new TranslateExtension();
            Date.Text = AppResources.Date;

            var columnTypes = new List<TypeModel>()
            {
                new TypeModel { Code = "TEXT", Name = Text.Text },
                new TypeModel { Code = "NUMERIC", Name = Numeric.Text },
                new TypeModel { Code = "DATE", Name = Date.Text },
            };
            _columnType.AddRange(columnTypes);
        }

        private TypeModel _selectedColumn = new TypeModel();
        public TypeModel SelectedColumn
        {
            get => _selectedColumn;
            set => SetProperty(ref _selectedColumn, value);
        }
    }
}

/*
 * Row that a column-editing list binds to. The two drag flags raise change notifications so the
 * view can restyle while a row is dragged or hovered; the column fields are plain properties that
 * don't notify.
 */
using Xamarin.CommunityToolkit.ObjectModel;

namespace BarcodeScanner.Models
{
    public class BarcodeAddColumnDto : ObservableObject
    {
        private bool _isBeingDragged;
        public bool IsBeingDragged
        {
            get { return _isBeingDragged; }
            set
            {
                SetProperty(ref _isBeingDragged, value);
            }
        }
        private bool _isBeingDraggedOver;
        public bool IsBeingDraggedOver
        {
            get { return _isBeingDraggedOver; }
            set
            {
                SetProperty(ref _isBeingDraggedOver, value);
            }
        }

        public int ID { get; set; }

        public string ColumnName { get; set; } = null!;

        public string ColumnType { get; set; } = null!;

        public int RowNumber { get; set; }
    }
}

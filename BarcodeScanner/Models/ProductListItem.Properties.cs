/*
 * Bindable view row for one scanned line that compares the counted OrderQty against the expected
 * InstructQty. Every quantity change, whether from the private plus and minus methods or from
 * direct assignment, passes through the OrderQty setter. That setter marks the edit, recolours the
 * row and stamps ModifyDate. Nullable backing fields let the setters tell a first assignment from
 * a later edit, and QtyStatus and ButtonStatus hold the string marker "UPDATE".
 */
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using System.Windows.Input;
using BarcodeScanner.Helpers;

namespace BarcodeScanner.Models;

public partial class ProductListItem : BindableObject
{
    public ICommand PlusButtonCommand { get; private set; }

    public ICommand MinusButtonCommand { get; private set; }

    /// <summary>
    /// There is no lower bound, so from 0 the count becomes -1. The OrderQty setter has already
    /// stamped ModifyDate with milliseconds, and the last line replaces that with a seconds-only
    /// stamp.
    /// </summary>
    private void MinusButton()
    {
        this.ButtonStatus = "UPDATE";
        this.OrderQty -= 1;
        this.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// Assigning OrderQty runs its setter, which sets QtyStatus, recolours the row and raises the
    /// change. ModifyDate is then overwritten without milliseconds.
    /// </summary>
    private void PlusButton()
    {
        this.ButtonStatus = "UPDATE";
        this.OrderQty += 1;
        this.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public int ID { get; set; }
    public int HeaderID { get; set; }

    public string Barcode { get; set; }

    public string BarcodeName { get; set; }
    public string Location { get; set; }

    public string ExpiryDate { get; set; }

    public string Comment { get; set; }
    private double _diffQty;
    /// <summary>
    /// Always computed from the two quantities: InstructQty 10 and OrderQty 7 give 3. The setter
    /// stores a value the getter does not read, and only raises the change notification.
    /// </summary>
    public double DiffQty
    {
        get { return this.InstructQty - this.OrderQty; }
        set
        {
            this._diffQty = value;
            this.OnPropertyChanged(nameof(DiffQty));
        }
    }
    public Color DiffColor
    {
        get
        {
            // Green requires an expected quantity above zero that the count has reached: instruct
            // 5 with order 5 or 6 is green, and order 4 is transparent. A null _orderQty makes the
            // lifted comparison false.
            if (this._instructQty != null && this._instructQty > 0 && this._instructQty <= this._orderQty)
            {
                return Xamarin.Forms.Color.LightGreen;
            }
            return Xamarin.Forms.Color.Transparent;
        }
        set
        {
            this._diffColor = value;
            this.OnPropertyChanged(nameof(DiffColor));
        }
    }
    /// <summary>
    /// Stays null until the first assignment, so a first value, even 0, is distinguishable from a
    /// later edit.
    /// </summary>
    private double? _orderQty;
    public double OrderQty
    {
        get { return this._orderQty.GetValueOrDefault(); }
        set
        {
            // If the value is unchanged, the method returns before any status, colour or timestamp
            // update. Null never equals a double, so the first assignment always proceeds.
            if (this._orderQty == value)
            {
                return;
            }
            // The first assignment, coming from null, leaves QtyStatus untouched. Every later
            // change marks it "UPDATE".
            if (this._orderQty != null)
            {
                this.QtyStatus = "UPDATE";
            }
            this._orderQty = value;
            // Uses the same rule as the DiffColor getter. Assigning DiffColor raises its change,
            // so bound views refresh the row colour.
            if (this._instructQty != null && this._instructQty > 0 && this._instructQty <= this._orderQty)
            {
                this.DiffColor = Xamarin.Forms.Color.LightGreen;
            }
            else
            {
                this.DiffColor = Xamarin.Forms.Color.Transparent;
            }
            // Uses a millisecond timestamp in local time, unlike the plus and minus methods.
            this.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            this.OnPropertyChanged("OrderQty");
        }
    }

    public string QtyStatus { get; set; }

    public string ButtonStatus { get; set; }

    public string ScanStatus { get; set; }
    /// <summary>
    /// Null until first set. While it is null, DiffColor stays transparent whatever the count.
    /// </summary>
    private double? _instructQty;
    public double InstructQty
    {
        get { return this._instructQty.GetValueOrDefault(); }
        // Only the InstructQty change is raised. DiffQty, DiffColor and InstructQtyDisplay are not
        // notified here.
        set
        {
            this._instructQty = value;
            this.OnPropertyChanged("InstructQty");
        }

    }
    public string InstructQtyDisplay
    {
        get
        {
            // Settings.DecimalPoint chooses between two custom formats. The second has no decimal
            // point, so the value is rounded to a whole number with group separators; under comma
            // grouping, 1234.6 shows as 1,235.
            if (Settings.DecimalPoint)
            {
                return InstructQty.ToString("#,###.0,0");
            }
            else
            {
                return InstructQty.ToString("#,###,0");
            }

        }
    }


    public string ModifyDate { get; set; }

    /// <summary>
    /// This field is public, so writing it directly skips the ScanDate change notification.
    /// </summary>
    public string _scanDate;

    public string ScanDate
    {
        get
        {
            return this._scanDate;
        }
        set
        {
            this._scanDate = value;
            this.OnPropertyChanged("ScanDate");
        }
    }

    /// <summary>
    /// This field is public, so writing it directly skips the ScanDateShort change notification.
    /// </summary>
    public string _scanDateShort;

    public string ScanDateShort
    {
        get
        {
            return this._scanDateShort;
        }
        set
        {
            this._scanDateShort = value;
            this.OnPropertyChanged("ScanDateShort");
        }
    }
    public string AddInfo { get; set; }
    public bool IsChecked { get; set; }

    public string Team { get; set; }

    public int ServerHeaderID { get; set; }

    public int ServerLineID { get; set; }

    public string Guid { get; set; }

    public string IsUse { get; set; }
}

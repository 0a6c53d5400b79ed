/*
 * Gives every derived model an integer SQLite primary key that is filled by auto-increment on
 * insert.
 */
using SQLite;

namespace BarcodeScanner.Models;
public class BaseModel
{
    [PrimaryKey, AutoIncrement]
    public int ID { get; set; }
}

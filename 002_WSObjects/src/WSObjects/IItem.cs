/*
 * Declares a contract for an item record with read-write text properties for identity, description
 * and hardware details, plus one decimal yield value.
 */
using System;

namespace WSObjects
{
    public interface IItem
    {
        String Code { get; set; }
        String Name { get; set; }
        String Description { get; set; }
        String Remarks { get; set; }
        String SerialNumber { get; set; }
        Decimal Yield { get; set; }
        String Model { get; set; }
        String Make { get; set; }
    }
}

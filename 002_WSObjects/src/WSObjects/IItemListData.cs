/*
 * Generic contract pairing a timestamp string with an array of detail entries of type T.
 */
using System;

namespace WSObjects
{
    public interface IItemListData<T>
    {
        String TimeStamp { get; set; }
        T[] Details { get; set; }
    }
}

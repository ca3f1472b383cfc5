using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace BrateLin.Support
{
    /// <summary>
    /// COM-интерфейс IDispatch (в BCL нет открытого типа); методы в порядке таблицы, до нужного ComHelper
    /// </summary>
    [ComImport]
    [Guid("00020400-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDispatch
    {
        /// <summary>
        /// Slots follow the IDispatch vtable after IUnknown; reordering or inserting a method would
        /// call the wrong slot.
        /// </summary>
        int GetTypeInfoCount(out int count);

        /// <summary>
        /// A failed HRESULT comes back as the return value rather than an exception.
        /// </summary>
        [PreserveSig]
        int GetTypeInfo(int iTInfo, int lcid, out ITypeInfo typeInfo);
    }
}

/*
 * Returns the type name a COM object reports through its IDispatch type information. When that
 * isn't possible it returns a short marker or an exception message, so callers get a string
 * instead of an exception.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

using System.Runtime.InteropServices;
using System.Reflection;

namespace BrateLin.Support
{
    class ComHelper
    {
        public static string GetTypeName(object comObj)
        {
            if (comObj == null)
                return "<null>";
            if (!Marshal.IsComObject(comObj))
                return "<not com obj>";

            // obtain a reference to its dispinterface -- note this is not the default dispinterface
            var disp = comObj as IDispatch;
            if (disp == null)
                return "doesn't imp IDispatch";

            // obtain a reference to the dispinterface's underlying ITypeInfo object
            ITypeInfo typeInfo = null;

            try
            {
                try
                {
                    // Index 0 requests the object's own type info, with locale 0 passed as the
                    // lcid.
                    disp.GetTypeInfo(0, 0, out typeInfo);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                // get the name of the interface
                string name = "";
                string str, docsStr;
                int helpCtx = -1;
                try
                {
                    // Member id -1 asks for documentation of the type itself rather than one of
                    // its members, so name receives the type's name.
                    typeInfo.GetDocumentation(-1, out name, out docsStr, out helpCtx, out str);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                
                return name;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                // Runs on every path that obtained typeInfo, including the early returns inside
                // the try.
                if (typeInfo != null)
                    Marshal.ReleaseComObject(typeInfo);
            }
        }
    }
}

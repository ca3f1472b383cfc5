/*
 * Re-raises the static SettingsManager.AxesBothColorSetChanged notification as an instance event
 * on a single shared object. The new boolean setting is passed as the sender.
 */
using System;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using BrateLin.Managers;
using System.Runtime.InteropServices;

namespace BrateLin.Entities
{
   [ComVisible(true)]
    public sealed class SettingsManagerInterceptor
   {
      /// <summary>
      /// Double-checked locking here ensures that only one instance is built, and so only one
      /// handler is added by the constructor.
      /// </summary>
      private static readonly object lockObject = new object();
        private static SettingsManagerInterceptor instance;

      private SettingsManagerInterceptor()
      {
         SubscribeToDynamicExcelEvents();
        }

      public static SettingsManagerInterceptor Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                            instance = new SettingsManagerInterceptor();
                    }
                }
                return instance;
            }
        }

      public event EventHandler ChangingBothAxesFCPaintingEvent;

      /// <summary>
      /// The constructor already calls this. Each further call adds another handler, and the event
      /// then fires once per handler for each change.
      /// </summary>
      public void SubscribeToDynamicExcelEvents()
      {
         SettingsManager.AxesBothColorSetChanged += SettingsManager_ChangingBothAxesFCPaintingEvent;
      }

      /// <summary>
      /// Removes one subscription, so after two subscribe calls the event still fires once.
      /// </summary>
      public void UnsubscribeFromDynamicExcelEvents()
      {
         SettingsManager.AxesBothColorSetChanged -= SettingsManager_ChangingBothAxesFCPaintingEvent;
      }

      private void SettingsManager_ChangingBothAxesFCPaintingEvent(bool value)
      {
         ChangingBothAxesFCPaintingEvent?.Invoke(value, EventArgs.Empty);
      }
    }
}

/*
 * Builds an order number from the local clock: "INV", then a date-derived number, then a
 * time-derived number padded to at least four digits.
 */
using System;

namespace PeachModels.Models
{
    public static class InvoiceNumberGenerator
    {
        /// <summary> Order number has been generated</summary>
        /// <returns>order number</returns>
        public static string OrderNumberGenerator()
        {
            var now = DateTime.Now;
            char pad = '0';

            var idT1 = (now.Year - 1800) + (now.Month * 10) + (now.Day);
            // Hour 14, minute 5, second 30 and 7 ms give 14000+500+300+7 = 14807.
            var idT2 = ((now.Hour * 1000) + (now.Minute * 100) + (now.Second * 10) + now.Millisecond);

            var idT3 = idT2.ToString().PadLeft(4, pad);

            var orderNumber = "INV" + idT1 + "" + idT3;

            return orderNumber;
        }
    }
}

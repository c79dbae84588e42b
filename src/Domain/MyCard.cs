/*
 * Plain data for a card: an IdConsec number, its code, the date it was enabled, a numeric state
 * and its mesa.
 */
namespace myOrder.Domain
{
    using System;

    public class MyCard
    {
        public int IdConsec { get; set; }

        public string CodeCard { get; set; }

        public DateTime DateEnabled { get; set; }

        public int State { get; set; }

        public int IdMesa { get; set; }
    }
}

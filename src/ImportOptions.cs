/*
 * Settings a writer keeps after Init: the card import type and the balance date put on cost
 * records.
 */
using System;

namespace EstateCardImport
{
    public class ImportOptions
    {
        public ImportCardType ImportCardType {
            get;
            set;
        }
        public DateTime BalanceDate {
            get;
            set;
        }
        public ImportOptions ()
        {
        }
    }
}

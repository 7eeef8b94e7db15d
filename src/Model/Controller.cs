/*
 * Holds a row of on/off switches keyed by ID, one boolean per feature name, and all of them start
 * true on a new instance. Each switch is written through SetWithNotif, and nothing in this class
 * reads one switch to decide another, so they change independently. Only ID is a key; the switches
 * carry no attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace QuateFen.Model
{
    public class Controller : NotifyBase
    {
        private int m_ID;
        [Key]
        public int ID { get => m_ID; set => SetWithNotif(ref m_ID, value); }

        /// <summary>
        /// Initialized true, so a Controller built in code rather than loaded has this switch on;
        /// the other ten switches follow the same default.
        /// </summary>
        private bool shift = true;

        /// <summary>
        /// This Shift is a bool flag, unlike the Shift navigation property on the bill models.
        /// </summary>
        public bool Shift
        {
            get { return shift; }
            set { SetWithNotif(ref shift, value); }
        }

        private bool sheek = true;

        public bool Sheek
        {
            get { return sheek; }
            set { SetWithNotif(ref sheek, value); }
        }

        private bool stuff = true;

        public bool Stuff
        {
            get { return stuff; }
            set { SetWithNotif(ref stuff, value); }
        }

        private bool itemsNotify = true;

        public bool ItemsNotify
        {
            get { return itemsNotify; }
            set { SetWithNotif(ref itemsNotify, value); }
        }

        private bool topSales = true;

        public bool TopSales
        {
            get { return topSales; }
            set { SetWithNotif(ref topSales, value); }
        }

        private bool summery = true;

        public bool Summery
        {
            get { return summery; }
            set { SetWithNotif(ref summery, value); }
        }

        private bool mandobus = true;

        public bool Mandobus
        {
            get { return mandobus; }
            set { SetWithNotif(ref mandobus, value); }
        }

        private bool maintance = true;

        public bool Maintance
        {
            get { return maintance; }
            set { SetWithNotif(ref maintance, value); }
        }

        private bool insto = true;

        public bool Insto
        {
            get { return insto; }
            set { SetWithNotif(ref insto, value); }
        }

        private bool creating = true;

        public bool Creating
        {
            get { return creating; }
            set { SetWithNotif(ref creating, value); }
        }

        private bool fixedRem = true;

        public bool FixedRem
        {
            get { return fixedRem; }
            set { SetWithNotif(ref fixedRem, value); }
        }


    }
}

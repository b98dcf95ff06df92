/*
 * Turns one cooler child element of a device status document into an Id and a normalized status,
 * and raises PropertyChanged when Status changes. RecordDetails builds one instance per element
 * found under its coolers node. The parameterless constructor leaves Id at 0 and Status null.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;

namespace LanreTor.Domain.Model.Equipment
{
    public class Cooler : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays 0 both for cooler0 and for any element name outside cooler0 through cooler7, so Id
        /// alone cannot tell these two cases apart.
        /// </summary>
        public int Id { get; private set; }

        private string status;
        public string Status
        {
            get { return status; }
            private set
            {
                if (value != status)
                {
                    status = value;
                    OnPropertyChanged("Status");
                }
            }
        }


        public Cooler()
        {

        }

        /// <summary>
        ///<?xml version="1.0" encoding="UTF-8" ?><disturbance><trigger>..</trigger><date>..</date><equipment>..</equipment><sync>..</sync>
        ///<primary_power>..</primary_power><memory_usage><fault>..</fault><disturbance>..</disturbance><tw>..</tw><steady-state>..</steady-state>
        ///<soe>..</soe><log>..</log></memory_usage><battery>..</battery><temperature>..</temperature><last_power_up>..</last_power_up>
        ///<fault_location><fault><id>..</id><date>..</date><value>..</value></fault><fault><id>..</id><date>..</date><value>..</value></fault>
        ///</fault_location><firmware_version>..</firmware_version><time_quality>..</time_quality><coolers><cooler0>..</cooler0><cooler1>..</cooler1>
        ///<cooler2>..</cooler2><cooler3>..</cooler3><cooler4>..</cooler4><cooler5>..</cooler5><cooler6>..</cooler6><cooler7>..</cooler7></coolers></disturbance>
        /// </summary>
        public Cooler(XContainer post)
        {
            // The cast throws InvalidCastException when the container passed in is a whole
            // document rather than a single element.
            var cooler = (XElement)post;

            if (cooler.Name == "cooler0")
                Id = 0;
            else if (cooler.Name == "cooler1")
                Id = 1;
            else if (cooler.Name == "cooler2")
                Id = 2;
            else if (cooler.Name == "cooler3")
                Id = 3;
            else if (cooler.Name == "cooler4")
                Id = 4;
            else if (cooler.Name == "cooler5")
                Id = 5;
            else if (cooler.Name == "cooler6")
                Id = 6;
            else if (cooler.Name == "cooler7")
                Id = 7;

            // An empty element has no first node, so Status keeps null.
            if (cooler.FirstNode != null)
            {
                // Only the first child node is read; for plain text content this is that text.
                Status = cooler.FirstNode.ToString();
                // The check ignores case, so "OK" or "nok" are kept as written, while for example
                // "warm" is replaced by null; Status therefore only ever holds one of the two
                // accepted words or null.
                if (Status.ToLower() != "ok" && Status.ToLower() != "nok")
                    Status = null;
            }

            
            
        }

        public override string ToString()
        {
            // A null Status prints as nothing after the comma, because string.Format renders null
            // arguments as empty.
            return string.Format("{0} , {1} ", Id, Status);
        }

        #region OnPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On property change.
        /// <remarks>
        /// everytime the object is manipulated.
        /// </remarks>
        /// </summary>
        /// <param name="propertyName">
        /// name of object manipulated.
        /// </param>
        private void OnPropertyChanged(string propertyName)
        {
            // Handlers are looked up at raise time; none can be attached while the constructor
            // runs, so the assignments made there notify nobody.
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}

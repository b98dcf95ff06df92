/*
 * Wraps one row of a record count query as a display pair: a description looked up from the row's
 * type code and the row's total as a number.
 */
using System;
using System.ComponentModel;
using System.Data;
using WelreNix.Util;

namespace LanreTor.Domain.Model
{
    public class RecordReport : INotifyPropertyChanged
    {

        private string title;
        //Example = Fault (Title) , 123 (Value)

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get { return title; }
            set
            {
                if (value != title)
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Holds the total; the int parsed by the constructor widens to double when assigned.
        /// </summary>
        private double aValue;
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public double Value
        {
            get { return aValue; }
            set
            {
                // Unlike Title, this setter raises PropertyChanged on every assignment, even when
                // the value is unchanged.
                aValue = value;
                if (PropertyChanged != null)
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }


        public RecordReport(DataRow row)
        {
            // The type column is trimmed before both the blank check and the
            // Constants.DescriptionTypes lookup, so " F " and "F" resolve to the same entry; a
            // blank or whitespace-only type gives an empty Title without any lookup.
            Title = string.IsNullOrWhiteSpace(row["type"].ToString().Trim()) ? "" : Constants.DescriptionTypes[row["type"].ToString().Trim()];
            // int.Parse uses the current culture and throws FormatException for a non-numeric
            // total, including a DBNull value, which converts to an empty string.
            Value = int.Parse(row["total"].ToString());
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
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}

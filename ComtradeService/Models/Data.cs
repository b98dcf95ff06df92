/*
 * Holds a list of sample records; the list starts as null.
 */
using System.Collections.Generic;

namespace ComtradeService.Models
{
    public class Data
    {
        public List<DataSampleRecord> DataSampleRecords;
    }
}

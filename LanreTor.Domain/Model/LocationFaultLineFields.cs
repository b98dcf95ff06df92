/*
 * One fault location line that a recorder wrote in a record's header: the circuit, the fault type
 * (a FaultType value) and the length as written (e.g. "12.345 Km"), stored against the record.
 */
namespace LanreTor.Domain.Model
{
	public partial class LocationFaultLine
	{
		public int Id { get; set; }
		public string Circuit { get; set; }
		public int Type { get; set; }
		public string Length { get; set; }
		public int ComtradeId { get; set; }
	}
}

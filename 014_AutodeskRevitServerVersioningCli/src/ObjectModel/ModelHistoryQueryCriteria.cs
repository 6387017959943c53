/*
 * Settings for a model history query: the sort order, plus an offset and a limit for paging.
 */
namespace Autodesk.RevitServer.Versioning.Client.ObjectModel {
	public class ModelHistoryQueryCriteria {
        public ModelHistoryQueryCriteria() {
            Order = ModelHistoryOrder.VersionDescending;
            // The parameterless form uses -1 for offset and limit. The other constructor stores
            // its values unchecked, so negative values pass through too.
            Offset = -1;
            Limit = -1;
        }
		
		public ModelHistoryQueryCriteria( ModelHistoryOrder order, int offset, int limit ) {
            this.Order = order;
            this.Offset = offset;
            this.Limit = limit;
        }
        public ModelHistoryOrder Order { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; }
    }
}

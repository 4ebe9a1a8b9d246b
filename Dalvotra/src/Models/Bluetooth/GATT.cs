/*
 * Stores service references and builds one Service per reference, keyed by service id, once
 * GATTInit receives a write handler; until then the services map is empty.
 */
using System.Collections.Generic;

namespace Dalvotra.Models.Bluetooth {
	public class GATT {
		public struct GATTServiceReference {
			public string serviceUuid;
			public string[] characteristicUuids;
		}

		private GATTServiceReference[] serviceReferences;
		private Dictionary<string, Service> services = new Dictionary<string, Service>();

		public GATT(GATTServiceReference[] serviceReferences) {
			this.serviceReferences = serviceReferences;
		}

		public void GATTInit(WriteCharValue writeHandler) {
			foreach (GATTServiceReference service_ref in serviceReferences) {
				// Indexer assignment, so a repeated service id keeps only the last Service.
				services[service_ref.serviceUuid] = new Service(service_ref.serviceUuid, service_ref.characteristicUuids, writeHandler);
			}
		}

	}
}

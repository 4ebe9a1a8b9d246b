/*
 * Groups the characteristics of one service, each built with the same write handler, and routes a
 * write by characteristic id to the matching one.
 */
using System.Collections.Generic;

namespace Dalvotra.Models.Bluetooth {
	public class Service {
		public string serviceUuid;
		public bool isValid;
		private Dictionary<string, Characteristic> characteristics = new Dictionary<string, Characteristic>();

		public Service(string serviceUuid, string[] characteristicUuids, WriteCharValue writeHandler) {
			this.serviceUuid = serviceUuid;

			foreach (string characteristicUuid in characteristicUuids) {
				// A repeated id in characteristicUuids overwrites the earlier entry.
				characteristics[characteristicUuid] = new Characteristic(serviceUuid, characteristicUuid, writeHandler);
			}
		}

		public void WriteCharacteristic(string characteristicUuid, byte[] data) {
			// An unknown id is ignored, so nothing is written and no error is raised.
			if (!characteristics.ContainsKey(characteristicUuid)) {
				return;
			}

			characteristics[characteristicUuid].Write(data);
		}

		public void WasFound() {
			isValid = true;
		}
	}
}

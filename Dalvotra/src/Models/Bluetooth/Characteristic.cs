/*
 * Holds one characteristic's service and characteristic ids and passes writes to the handler given
 * at construction; isValid stays false until WasFound is called.
 */
namespace Dalvotra.Models.Bluetooth {
	public class Characteristic {
		public string serviceUuid;
		public string characteristicUuid;
		public bool isValid;

		private WriteCharValue writeValue = (a, b, c) => { };

		public Characteristic(string serviceUuid, string characteristicUuid, WriteCharValue writeHandler) {
			this.writeValue = writeHandler;
			this.serviceUuid = serviceUuid;
			this.characteristicUuid = characteristicUuid;
		}

		public void WasFound() {
			isValid = true;
		}

		public void Write(byte[] data) {
			writeValue(serviceUuid, characteristicUuid, data);
		}
	}
}

/*
 * Android variant of the IAP manager: it supplies the singleton and pulls the Google Play
 * signature and the inner purchase JSON out of a receipt string, by parsing the receipt and then
 * its Payload field as JSON.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Galnovia.Interfaces;

namespace Galnovia.IAPs
{
	public class IAPsManagerAndroid : IAPsManager
	{
		private IAPsManagerAndroid(){}	

		/// <summary>
		/// Creates an instance only when the shared slot is empty; if another subclass already
		/// filled it, that instance is returned.
		/// </summary>
		public static IAPsManager GetInstance()
		{
			if(IAPsManager.instance == null)
			{
				IAPsManager.instance = new IAPsManagerAndroid();
			}

			return IAPsManager.instance;
		}

		/// <summary>
		/// Restore is answered at once with the fail event, and no store call is made.
		/// </summary>
		public override void RestoreProducts()
		{
			DDebug.LogError("Products shouldn't be restored on Android platform");

			if(restoreFailedEvent != null) { restoreFailedEvent("All products will be restored during next initialization");}
		}


		protected override string GetReceiptSignature(string json)
		{
			var signature = string.Empty;
			var objRecipt = JsonUtility.FromJson<GoogleJsonReceipt>(json);
			// Payload is itself a JSON string, so a second parse is needed to reach signature and
			// json.
			var objPayload = JsonUtility.FromJson<GoogleJsonPayload>(objRecipt.Payload);
			signature = objPayload.signature;
			return signature;
		}

		protected override string GetReceiptForDDNA(string json)
		{
			var recipt = string.Empty;
			var objRecipt = JsonUtility.FromJson<GoogleJsonReceipt>(json);
			var objPayload = JsonUtility.FromJson<GoogleJsonPayload>(objRecipt.Payload);
			recipt = objPayload.json;
			return recipt;
		}

		[System.Serializable]
		private class GoogleJsonReceipt
		{
			public string Payload = string.Empty;
			public string TransactionID = string.Empty;
			public string Store = string.Empty;
		}

		[System.Serializable]
		private class GoogleJsonPayload
		{
			public string signature = string.Empty;
			public string json = string.Empty;
		}
	}
}

// Stand-in for the platform store billing service: connects at once, and answers every purchase as not paid (failed) unless a test has called AnswerPurchasesAsPaidForTests.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Billing
{
	/// <summary>
	/// A purchase the store reports as paid: the order's data (JSON text) and the store's
	/// signature of it, which the content server validates.
	/// </summary>
	public class BillingPurchase
	{
		public string ProductId;
		public string OrderId;
		public string PurchaseData;
		public string Signature;
	}

	public static class BillingService
	{
		/// <summary>
		/// Error text reported for a purchase the store did not get paid for.
		/// </summary>
		public const string NotPaidError = "The purchase was not completed: payment was not received.";

		private static bool answerPaid;
		private static int orderCounter;

		public static bool IsConnected { get; private set; }

		/// <summary>
		/// Connects to the store with the app's public key; the answer comes through onConnected.
		/// </summary>
		public static void Connect(string publicKey, Action<bool, string> onConnected)
		{
			IsConnected = true;
			if (onConnected != null)
			{
				onConnected(true, null);
			}
		}

		public static void Disconnect()
		{
			IsConnected = false;
		}

		/// <summary>
		/// Asks the store to buy productId. Without a test switch the store answers through
		/// onFailed that the purchase was not paid.
		/// </summary>
		public static void Purchase(string productId, Action<BillingPurchase> onPaid, Action<string> onFailed)
		{
			if (!IsConnected)
			{
				if (onFailed != null)
				{
					onFailed("The store is not connected.");
				}
				return;
			}

			if (string.IsNullOrEmpty(productId))
			{
				if (onFailed != null)
				{
					onFailed("No product given.");
				}
				return;
			}

			if (!answerPaid)
			{
				if (onFailed != null)
				{
					onFailed(NotPaidError);
				}
				return;
			}

			orderCounter++;
			BillingPurchase purchase = new BillingPurchase();
			purchase.ProductId = productId;
			purchase.OrderId = "TEST." + orderCounter.ToString(CultureInfo.InvariantCulture);
			purchase.PurchaseData = "{\"orderId\":\"" + purchase.OrderId + "\",\"productId\":\"" + productId + "\",\"purchaseState\":0}";
			purchase.Signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(purchase.PurchaseData)));
			if (onPaid != null)
			{
				onPaid(purchase);
			}
		}

		/// <summary>
		/// For tests only: makes the store answer purchases as paid (true) or not paid (false,
		/// the normal answer).
		/// </summary>
		public static void AnswerPurchasesAsPaidForTests(bool paid)
		{
			answerPaid = paid;
		}
	}
}

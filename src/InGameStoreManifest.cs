/*
 * Builds a list of InGameStoreItem from a manifest file read through CSVFile_List. The header row
 * gives the labels, each later row becomes one item, and fields map to labels by position. Unknown
 * labels, empty fields and fields beyond the label count are skipped. A value that fails to parse
 * leaves that property at its default.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class InGameStoreManifest
	{
		public InGameStoreManifest(string manifestPath)
		{
			mFilePath = manifestPath;

			CSVFile_List csvFile = new CSVFile_List(mFilePath);
			if (csvFile != null)
			{
				try
				{
					string labelsStr = csvFile.GetLabels();
					string[] labels = labelsStr.Split(new char[] { '\uE000' });


					foreach (string rowStr in csvFile)
					{
						string[] rowFields = rowStr.Split(new char[] { '\uE000' });
						InGameStoreItem storeItem = new InGameStoreItem();

						for (int fieldIndex = 0; fieldIndex < rowFields.Length; fieldIndex++)
						{
							// Extra fields with no label and empty fields are skipped, leaving the
							// item's defaults in place.
							if ((fieldIndex >= labels.Length) || (rowFields[fieldIndex] == ""))
								continue;

							string label = labels[fieldIndex];
							switch (label)
							{
								case "invoiceId":
									try
									{
										storeItem.InvoiceId = Convert.ToUInt32(rowFields[fieldIndex]);
									}
									catch (Exception)
									{
									}
									break;
								case "packageId":
									storeItem.PackageId = rowFields[fieldIndex];
									break;
								case "shortDescription":
									storeItem.ShortDescription = rowFields[fieldIndex];
									break;
								case "purchaseDate":
									try
									{
										// The expected format is space-separated day, month, year
										// and then colon-separated hour, minute, second. Any
										// missing or non-numeric part, or an impossible date,
										// leaves PurchaseDate unchanged.
										string[] dateTimeStr = rowFields[fieldIndex].Split(new char[] { ' ' });
										int day = Convert.ToInt32(dateTimeStr[0]);
										int month = Convert.ToInt32(dateTimeStr[1]);
										int year = Convert.ToInt32(dateTimeStr[2]);
										string[] timeStr = dateTimeStr[3].Split(new char[] { ':' });
										int hour = Convert.ToInt32(timeStr[0]);
										int minute = Convert.ToInt32(timeStr[1]);
										int second = Convert.ToInt32(timeStr[2]);
										DateTime purchaseDateTime = new DateTime(year, month, day, hour, minute, second);
										storeItem.PurchaseDate = purchaseDateTime;
									}
									catch (Exception)
									{
									}
									break;
								case "giftedFrom":
									storeItem.BuyerName = rowFields[fieldIndex];
									break;
								case "version":
									try
									{
										storeItem.ObjectVersion = Convert.ToUInt32(rowFields[fieldIndex]);
									}
									catch (Exception)
									{
									}
									break;
								case "contentType":
									// object and BuyMode both map to buy objects; any unrecognized
									// value gives kCTUnknown.
									switch (rowFields[fieldIndex])
									{
										case "object":
										case "BuyMode":
											storeItem.ContentType = InGameStoreItem.ContentTypes.kCTBuyObject;
											break;
										case "BuildMode":
											storeItem.ContentType = InGameStoreItem.ContentTypes.kCTBuildObject;
											break;
										case "CASPart":
											storeItem.ContentType = InGameStoreItem.ContentTypes.kCTCASPart;
											break;
										case "World":
											storeItem.ContentType = InGameStoreItem.ContentTypes.kCTWorld;
											break;
										default:
											storeItem.ContentType = InGameStoreItem.ContentTypes.kCTUnknown;
											break;
									}
									break;
								case "productId":
									try
									{
										string productIdStr = rowFields[fieldIndex];
										// The 9-character prefix is stripped before parsing, so
										// OFB-SIM3:123 gives 123, and a bare 123 also gives 123.
										if (productIdStr.StartsWith("OFB-SIM3:"))
										{
											productIdStr = productIdStr.Substring(9);
										}
										storeItem.OFBId = Convert.ToUInt32(productIdStr);
									}
									catch (Exception)
									{
									}
									break;
							}
						}

						// An item is added even when none of its fields matched.
						mStoreManifestList.Add(storeItem);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		public List<InGameStoreItem> ManifestList
		{
			get
			{
				return mStoreManifestList;
			}
		}

		private string mFilePath;
		private List<InGameStoreItem> mStoreManifestList = new List<InGameStoreItem>();
	}
}

/*
 * Describes a purchasable product: the serialized identifier is entered in the Inspector, while
 * Store.ProductListReceived fills the hidden title, description and price fields from the
 * platform's reply. ToString gives identifier, consumability and formatted price.
 */
using System;

namespace Elvevik.iAP
{
	[Serializable]
	public class Product
	{
		[UnityEngine.SerializeField]
		public string ProductIdentifier;

		[UnityEngine.HideInInspector] public string Title;
		[UnityEngine.HideInInspector] public string Description;
		[UnityEngine.HideInInspector] public float Price;
		[UnityEngine.HideInInspector] public string CurrencySymbol;
		[UnityEngine.HideInInspector] public string CurrencyCode;
		[UnityEngine.HideInInspector] public string FormattedPrice;
		[UnityEngine.HideInInspector] public bool NonConsumable;
		
		/// <summary>
		/// The inverse of NonConsumable, which defaults to false, so a product counts as consumable
		/// unless it is flagged otherwise.
		/// </summary>
		public bool Consumable { get { return NonConsumable ? false : true; } }
		
		public override string ToString()
		{
    		return string.Format("[Product: {0}, Consumable={1}, Price={2}]" , ProductIdentifier, Consumable, FormattedPrice);
    	}
	}
}

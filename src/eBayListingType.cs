using System;

namespace eBayDesktopAuction
{
	/// <summary>
	/// The listing types the auction site reports. Unknown is what a listing keeps when its type is
	/// not recognised; Undefined is the same value under the name the bid panel refuses.
	/// </summary>
	public enum eBayListingType
	{
		Unknown,
		Undefined = Unknown,
		Chinese,
		Dutch,
		Auction,
		Live,
		AdType,
		PersonalOffer,
		FixedPriceItem,
		Half
	}
}

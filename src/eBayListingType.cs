using System;

namespace eBayDesktopAuction
{
	/// <summary>
	/// The listing types the auction site reports. Unknown is what a listing keeps when its type is
	/// not recognised.
	/// </summary>
	public enum eBayListingType
	{
		Unknown,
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

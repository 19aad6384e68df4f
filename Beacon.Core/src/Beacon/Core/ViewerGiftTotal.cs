/*
 * Groups a gift's key and name with its quantity, diamond and unvalued-quantity totals.
 */
namespace Beacon.Core;

public sealed record ViewerGiftTotal(string GiftKey, string Name, long Quantity, long Diamonds, long UnvaluedQuantity);

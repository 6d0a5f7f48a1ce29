// The order indexes HexCard.cardSymbols and HexCard.cardColors.
public enum CardType {
    Manufacturing,
    Marketing,
    Administration,
    Sales
}

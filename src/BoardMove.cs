/*
 * A swap the AI may play, from one cell to a neighbour, and what it would break, by type (Moon,
 * Star, Sun, Power).
 */
public class BoardMove
{
	public int fromX;
	public int fromY;
	public int toX;
	public int toY;
	public int[] explodedGemByType = new int[4];

	public BoardMove(int fromX, int fromY, int toX, int toY)
	{
		this.fromX = fromX;
		this.fromY = fromY;
		this.toX = toX;
		this.toY = toY;
	}
}

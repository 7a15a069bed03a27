using UnityEngine;

// Cellular automata for blob shapes. Grids are indexed [y, x].
public static class CA {

	// Fills a width by height grid at random (fillPercent alive), then runs the cave rules
	// iterations times: a live cell with fewer than deathLimit live neighbours dies, a dead cell
	// with more than birthLimit comes alive. Cells off the grid count as alive when edgesAreWalls.
	public static bool[,] CellularAutomata(int width, int height, bool edgesAreWalls, int fillPercent, int iterations, bool useDiagonals, int birthLimit, int deathLimit) {
		bool[,] map = new bool[height, width];
		for (int y = 0; y < height; y++)
			for (int x = 0; x < width; x++)
				map [y, x] = Random.Range (0, 100) < fillPercent;

		for (int i = 0; i < iterations; i++) {
			bool[,] next = new bool[height, width];
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					int n = 0;
					for (int dy = -1; dy <= 1; dy++) {
						for (int dx = -1; dx <= 1; dx++) {
							if ((dx == 0 && dy == 0) || (!useDiagonals && dx != 0 && dy != 0))
								continue;
							int nx = x + dx, ny = y + dy;
							if (nx < 0 || ny < 0 || nx >= width || ny >= height) {
								if (edgesAreWalls) n++;
							} else if (map [ny, nx]) {
								n++;
							}
						}
					}
					next [y, x] = map [y, x] ? n >= deathLimit : n > birthLimit;
				}
			}
			map = next;
		}
		return map;
	}

	// Stamps the live cells of shape into world, centred on X, Y; cells off the world are dropped.
	public static bool[,] PlaceInWorld(bool[,] world, bool[,] shape, int X, int Y) {
		int h = shape.GetLength (0), w = shape.GetLength (1);
		for (int y = 0; y < h; y++) {
			for (int x = 0; x < w; x++) {
				int wy = Y + y - h / 2, wx = X + x - w / 2;
				if (shape [y, x] && wy >= 0 && wx >= 0 && wy < world.GetLength (0) && wx < world.GetLength (1))
					world [wy, wx] = true;
			}
		}
		return world;
	}
}

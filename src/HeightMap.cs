/*
 * Builds square or rectangular integer heightmaps, either by diamond-square subdivision or by
 * inverse-distance weighting of random low and high control points, and reshapes them with min-max
 * normalization to 0..1 and a 3x3 mean blur, each in int and float overloads. All methods are
 * static and share no state, and arrays are indexed [row, column]. Random values come from
 * UnityEngine.Random.
 */
using UnityEngine;

public class HeightMap : MonoBehaviour
{
	public static int[,] DiamondSquare(int largestWorldDimensionSize, float roughness)
	{
		// Finds the smallest grid of 2^n + 1 cells per side, with n at least 1, that reaches the
		// requested size: a request of 100 gives 129, and anything up to 3 gives 3.
		int n = 1;
		int size = (int)Mathf.Pow(2f, n) + 1;
		while (size < largestWorldDimensionSize)
		{
			n++;
			size = (int)Mathf.Pow(2f, n) + 1;
		}
		int range = 128;
		int randomRange = 128;

		int[,] map = new int[size, size];

		// All four corners start at 128 so the first square step has a fixed average to build on.
		map[size - 1, size - 1] = map[size - 1, 0] = map[0, size - 1] = map[0, 0] = range;

		// Each pass halves the cell span, e.g. 128, 64, ... 2, so every cell is filled once the
		// span reaches 2.
		for (int steps = size - 1; steps >= 2; steps = steps / 2)
		{
			int halfStep = steps / 2;

			for (int posY = 0; posY < size - 1; posY += steps)
			{
				for (int posX = 0; posX < size - 1; posX += steps)
				{
					double average = map[posY, posX] + map[posY + steps, posX] + map[posY, posX + steps] + map[posY + steps, posX + steps];
					average = average / 4;
					// Range's int upper bound is exclusive, so the +1 makes the noise span
					// -randomRange to +randomRange inclusive.
					int randomNum = UnityEngine.Random.Range(-randomRange, randomRange + 1);

					map[posY + halfStep, posX + halfStep] = (int)average + randomNum;
				}
			}

			for (int posY = 0; posY < size - 1; posY += halfStep)
			{
				// Diamond points sit on the offset lattice: with steps 4 and halfStep 2, row 0
				// starts at column 2 and row 2 starts at column 0.
				for (int posX = (posY + halfStep) % (steps); posX < size - 1; posX += steps)
				{
					// Indices wrap with % (size - 1), so edge points average with values from the
					// opposite side of the grid, and the last row and column copy the first.
					double average = map[(posY - halfStep + size - 1) % (size - 1), posX] + map[(posY + halfStep) % (size - 1), posX] + map[posY, (posX + halfStep) % (size - 1)] + map[posY, (posX - halfStep + size - 1) % (size - 1)];
					average = average / 4;
					int randomNum = UnityEngine.Random.Range(-randomRange, randomRange + 1);

					map[posY, posX] = (int)average + randomNum;
					if (posY == 0) map[size - 1, posX] = map[posY, posX];
					if (posX == 0) map[posY, size - 1] = map[posY, posX];
				}
			}

			// The range shrinks by 2^-roughness each pass, truncated: roughness 1 halves it.
			randomRange = (int)(randomRange * Mathf.Pow(2f, -roughness));
		}

		return map;
	}

	public static int[,] IDW(int width, int height, int numOfPoints)
	{
		int[,] maxMap = new int[height, width];

		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < width; j++)
			{
				maxMap[i, j] = 0;
			}
		}

		Point[] points = new Point[numOfPoints];

		// The first half of the points get low values 0..63 and the rest high values 192..255; an
		// odd count gives one extra high point.
		for (int i = 0; i < numOfPoints / 2; i++)
		{
			int w = Random.Range(0, width);
			int h = Random.Range(0, height);

			int v = Random.Range(0, 64);

			points[i] = new Point(w, h, v);
			maxMap[h, w] = v;
		}

		for (int i = numOfPoints / 2; i < numOfPoints; i++)
		{
			int w = Random.Range(0, width);
			int h = Random.Range(0, height);

			int v = Random.Range(192, 256);

			points[i] = new Point(w, h, v);
			maxMap[h, w] = v;
		}

		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < width; j++)
			{
				float sum1 = 0;
				float sum2 = 0;

				for (int k = 0; k < numOfPoints; k++)
				{
					float distance = Vector2.Distance(new Vector2(points[k].posX, points[k].posY), new Vector2(j, i));

					// A pixel on a control point takes that point's value exactly, which also
					// avoids dividing by zero below.
					if (distance == 0f)
					{
						sum1 = 1;
						sum2 = points[k].val;
						break;
					}

					// Weight falls with squared distance: a pixel 1 away from value 0 and 2 away
					// from value 255 gets weights 1 and 0.25, giving 63.75 / 1.25 = 51.
					float weight = 1 / (Mathf.Pow(distance, 2));

					sum1 += weight;
					sum2 += weight * points[k].val;
				}

				maxMap[i, j] = (int)(sum2 / sum1);
			}
		}

		return maxMap;
	}

	public static float[,] Normalize(int[,] heightmap)
	{
		float[,] normalizedHeightmap = new float[heightmap.GetLength(0), heightmap.GetLength(1)];

		int minVal = int.MaxValue;
		int maxVal = int.MinValue;

		for (int i = 0; i < normalizedHeightmap.GetLength(0); i++)
		{
			for (int j = 0; j < normalizedHeightmap.GetLength(1); j++)
			{
				if (heightmap[i, j] > maxVal)
					maxVal = heightmap[i, j];

				if (heightmap[i, j] < minVal)
					minVal = heightmap[i, j];
			}
		}

		for (int i = 0; i < normalizedHeightmap.GetLength(0); i++)
		{
			for (int j = 0; j < normalizedHeightmap.GetLength(1); j++)
			{
				// Maps the minimum to 0 and maximum to 1: with min 10 and max 50, 30 becomes 0.5;
				// the float cast keeps the division from truncating.
				normalizedHeightmap[i, j] = (float)(heightmap[i, j] - minVal) / (maxVal - minVal);
			}
		}

		return normalizedHeightmap;
	}

	public static float[,] Normalize(float[,] heightmap)
	{
		float[,] normalizedHeightmap = new float[heightmap.GetLength(0), heightmap.GetLength(1)];

		float minVal = float.MaxValue;
		float maxVal = float.MinValue;

		for (int i = 0; i < normalizedHeightmap.GetLength(0); i++)
		{
			for (int j = 0; j < normalizedHeightmap.GetLength(1); j++)
			{
				if (heightmap[i, j] > maxVal)
					maxVal = heightmap[i, j];

				if (heightmap[i, j] < minVal)
					minVal = heightmap[i, j];
			}
		}

		for (int i = 0; i < normalizedHeightmap.GetLength(0); i++)
		{
			for (int j = 0; j < normalizedHeightmap.GetLength(1); j++)
			{
				normalizedHeightmap[i, j] = (heightmap[i, j] - minVal) / (maxVal - minVal);
			}
		}

		return normalizedHeightmap;
	}

	public static int[,] MeanBlur(int[,] heightmap)
	{
		int[,] newMap = heightmap;

		// Border rows and columns are skipped, so every cell read has all eight neighbours in
		// range.
		for (int i = 1; i < newMap.GetLength(0) - 1; i++)
		{
			for (int j = 1; j < newMap.GetLength(1) - 1; j++)
			{
				int sum = 0;

				for (int k = -1; k <= 1; k++)
				{
					for (int l = -1; l <= 1; l++)
					{
						sum += heightmap[i + k, j + l];
					}
				}

				// Integer division truncates the mean, e.g. a sum of 26 gives 2.
				newMap[i, j] = sum / 9;
			}
		}

		return newMap;
	}

	public static float[,] MeanBlur(float[,] heightmap)
	{
		float[,] newMap = heightmap;

		for (int i = 1; i < newMap.GetLength(0) - 1; i++)
		{
			for (int j = 1; j < newMap.GetLength(1) - 1; j++)
			{
				float sum = 0;

				for (int k = -1; k <= 1; k++)
				{
					for (int l = -1; l <= 1; l++)
					{
						sum += heightmap[i + k, j + l];
					}
				}

				newMap[i, j] = sum / 9;
			}
		}

		return newMap;
	}

	private struct Point
	{
		/// <summary>
		/// posX is the column and posY the row, matching how IDW indexes the map as [h, w].
		/// </summary>
		public int posX;
		public int posY;
		public int val;

		public Point(int posX, int posY, int val)
		{
			this.posX = posX;
			this.posY = posY;
			this.val = val;
		}
	}
}

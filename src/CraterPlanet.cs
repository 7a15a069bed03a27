/*
 * Recolours the inherited texture's opaque pixels with mainColor, then stamps craterColor blobs
 * made by CA onto randomly chosen opaque pixels. RandomPlanet only picks new colours and an
 * amount, so DrawPlanet has to run afterwards for them to show.
 */
using UnityEngine;

public class CraterPlanet : PixelPlanet {
	
	public Color mainColor = Color.gray;
	public Color craterColor = new Color (0.7f, 0.7f, 0.7f);

	[Range(0,1)]
	public float craterAmount = 0.5f;

	float maxProb = 20;


	// Using the curent texture, generate a planet
	public override void DrawPlanet(){



		// fill in the planet
		for(int Y = 0; Y < texture.height; Y++){
			for(int X = 0; X < texture.width; X++){
				if(texture.GetPixel(X,Y).a != 0){
					texture.SetPixel (X, Y, mainColor);
				}
			}
		}


		// add on the craters
		for (int Y = 0; Y < texture.height; Y++) {
			for (int X = 0; X < texture.width; X++) {
				if (texture.GetPixel (X, Y).a != 0) {
					// Each opaque pixel starts a crater with a chance of maxProb*craterAmount
					// percent: at craterAmount 0.5 that is 20*0.5 = 10 in 100.
					if (Random.Range (0f, 100f) < maxProb*craterAmount) {
						bool[,] crater = CA.CellularAutomata (5, 5, false, 90, 2, true, 4, 2);

						crater = CA.PlaceInWorld (new bool[texture.height, texture.width], crater, X, Y);

						for (int Y1 = 0; Y1 < texture.height; Y1++) {
							for (int X1 = 0; X1 < texture.width; X1++) {
								// Crater cells over transparent pixels are skipped, so craters
								// stay inside the outline.
								if (texture.GetPixel (X1, Y1).a != 0 && crater [Y1, X1]) {
									texture.SetPixel (X1, Y1, craterColor);
								}
							}
						}
					}
				}
			}
		}


	}

	// Generate a random planet
	public override void RandomPlanet(){

		mainColor = PixelTool.RandomColor ();
		craterColor = PixelTool.RandomColor ();
		craterAmount = Random.Range (0f, 1f);
	}

}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameMaster : MonoBehaviour
{
    public List<GameObject> spawnPoints = new List<GameObject>();
    private Camera mainCamera;

    [SerializeField] GameObject[] characters = null;
    [SerializeField] GameObject menu = null;
    [SerializeField] GameObject spawnPoint = null;
    [SerializeField] Transform startingSpawn = null;
    [SerializeField] int numOfCellsPerRow = 0;
    [SerializeField] int numOfRows = 0;
    [SerializeField] SpotlightMovement spotlight = null;

    float xPos;
    float yPos;

    public bool hasStarted;

    void Start()
    {
        mainCamera = Camera.main; // Cache the main camera for better performance

        if (spawnPoint != null)
        {
            // Assign initial xPos and yPos from the startingSpawn transform
            if (startingSpawn != null)
            {
                xPos = startingSpawn.position.x;
                yPos = startingSpawn.position.y;
            }

            // Lays out a numOfRows by numOfCellsPerRow grid at 4-unit spacing, filling spawnPoints
            // row by row from top to bottom. Each row moves x back by a fixed 40, which returns to
            // the first column only when numOfCellsPerRow is 10.
            for (int j = 0; j < numOfRows; j++)
            {
                for (int i = 0; i < numOfCellsPerRow; i++)
                {
                    // Instantiate spawn points and characters
                    spawnPoints.Add(Instantiate(spawnPoint, new Vector3(xPos, yPos, 0), Quaternion.identity));
                    // Integer Random.Range excludes its upper bound, so indexes 0 to 4 are drawn
                    // and characters needs at least five entries.
                    GameObject fakeCharacter = Instantiate(characters[Random.Range(0, 5)], new Vector3(xPos, yPos, 0), Quaternion.identity);

                    // Random flipping for characters
                    if (Random.Range(0, 100) < 33)
                    {
                        fakeCharacter.GetComponent<Transform>().localScale = new Vector3(-1, 1, 1);
                    }

                    // Adjust xPos for next instantiation
                    xPos = xPos + 4f;
                }

                // Move to the next row by decreasing yPos
                yPos = yPos - 4f;

                // Adjust xPos to wrap around to the starting point for the new row
                xPos = xPos - 40f;
            }
        }
    }


    public void BeginGame()
    {
        // mainCamera is cached in Start, so this must not be called before Start has run.
        StartCoroutine(CameraZoomDelay());
    }

    IEnumerator CameraZoomDelay()
    {
        mainCamera.GetComponent<Animator>().SetTrigger("startGame"); // Perform camera zoom and bounce animation

        yield return new WaitForSeconds(2); // Wait for animation to finish and menu to dissappear

        // Both flags are set only after the wait, so Space presses during the zoom are ignored.
        hasStarted = true;
        spotlight.canInput = true;
    }
}

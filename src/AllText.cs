/*
 * Empty MonoBehaviour component that holds no fields and defines no behaviour.
 */
using UnityEngine;


public class AllText : MonoBehaviour
{
}

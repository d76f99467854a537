/*
 * Shows exactly one child GameObject at a time, chosen by index, after sorting the children with
 * GameObjectComparer. Init collects and hides all children except the first, and runs lazily so
 * SetIndex works even before Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class LabelNumber : MonoBehaviour
{
    List<GameObject> numbers;
    int currentIndex;
    bool inited;

    void Awake()
    {
        if(!inited)
        {
            Init();
        }
    }

    void Init()
    {
        numbers = new List<GameObject>();

        foreach(Transform number in gameObject.transform)
        {
            numbers.Add(number.gameObject);
        }
        numbers.Sort(new GameObjectComparer());

        foreach(var number in numbers)
        {
            number.SetActive(false);
        }

        numbers[0].SetActive(true);

        inited = true;
    }

    /// <summary>
    /// Hides the current child, shows the child at index and returns it.
    /// </summary>
    public GameObject SetIndex(int index)
    {
        if(!inited)
        {
            Init();
        }

        if(index < 0 || index > numbers.Count - 1)
        {
            DDebug.LogError("Wrong index: " + index);
        }

        numbers[currentIndex].SetActive(false);

        currentIndex = index;
        GameObject num = numbers[currentIndex];
        num.SetActive(true);

        return num;
    }

}

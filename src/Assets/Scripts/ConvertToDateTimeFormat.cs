/*
 * Adds a dash while the user types once the text reaches four or seven characters, giving a layout
 * like 1234-56-78.
 */
using UnityEngine;
using UnityEngine.UI;
public class ConvertToDateTimeFormat : MonoBehaviour
{

    public void Formating(InputField Input)
    {
        // Only growing text triggers the dash, so deleting back past a dash does not add it again.
        if (oldLength < transform.GetComponent<InputField>().text.Length)
        {
            string val = Input.text;
            if (val.Length == 4 || val.Length == 7)
            {
                transform.GetComponent<InputField>().text = val + "-";
                transform.GetComponent<InputField>().caretPosition = transform.GetComponent<InputField>().text.Length;
            }
        }
        oldLength = transform.GetComponent<InputField>().text.Length;
    }

    private int oldLength = 0;
}

/*
 * Converts objects to and from JSON strings, and reads or writes JSON files. Both writes, by
 * string or by object, return a Boolean.
 */
using System;

namespace WelreRel.DotNetAgent.BasicTypes.JSON
{
    public interface IJSONFormatter
    {
        String ToJSON(Object obj);

        Object ToObject(String jsonString);

        Boolean WriteToFile(String filePath, String jsonString);

        Boolean WriteToFile(String filePath, Object obj);

        String ReadStringFromFile(String filePath);

        Object ReadObjectFromFile(String filePath);
    }
}

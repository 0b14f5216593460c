/*
 * Reads RR intervals, with optional timestamps, from a comma-separated file and returns the values
 * alongside times in seconds from the first timestamp. CSVFileWriter formats a list of values as
 * one value per line.
 */
using System.IO;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Text;

public static class CSVFileParser{
    public static Tuple<double[], double[]> ParseFile(string fileName){
        // The path is relative to the process working directory, and a missing file throws.
        // Closing the reader later also closes this stream.
        FileStream fileStream = new FileStream("Resources/Input/" + fileName, FileMode.Open);
        StreamReader fileReader = new StreamReader(fileStream);

        string line;
        List<double> RRs = new List<double>();
        List<DateTime> RRTimes = new List<DateTime>();

        while ((line = fileReader.ReadLine()) != null)
        {
            string[] words = line.Split(',');
            if (words.Length == 1)
            {
                double dataPoint = Convert.ToDouble(words[0]);
                RRs.Add(dataPoint);
            }
            else if (words.Length == 2)
            {
                double dataPoint = Convert.ToDouble(words[0]);
                DateTime dataTime = Convert.ToDateTime(words[1]);
                RRs.Add(dataPoint);
                RRTimes.Add(dataTime);
            }
        }//End of While
        fileReader.Close();
        // Without timestamps, the second array is all zeros, one per value.
        var data = new Tuple<double[], double[]>(RRs.ToArray(), new double[RRs.Count]);
        if (RRTimes.Count != 0)
        {
            double[] relTimes = new double[RRTimes.Count];
            relTimes[0] = 0;
            for (int i = 1; i < RRTimes.Count; i++){
                TimeSpan cha = RRTimes[i] - RRTimes[i - 1];
                // This is a running sum of gaps: times 12:00:00, 12:00:01 and 12:00:02.5 give 0, 1
                // and 2.5. If only some lines had timestamps, this array is shorter than the RR
                // array.
                relTimes[i] = cha.TotalSeconds + relTimes[i - 1];
            }
            data = new Tuple<double[], double[]>(RRs.ToArray(), relTimes);
            return data;
        }

        return data;
    }//End of Function

}//End of Class

public class CSVFileWriter{

    public CSVFileWriter(){
    }

    public static void WriteToFile(List<double> smoothedResults, string filename){
        StringBuilder csvContent = new StringBuilder();
        
        for ( int i = 0; i < smoothedResults.Count; i++ ){
            // Each value uses its default ToString form and ends with \n.
            string newLine = smoothedResults[i].ToString() + "\n";
            csvContent.Append(newLine);
        }
    }
}

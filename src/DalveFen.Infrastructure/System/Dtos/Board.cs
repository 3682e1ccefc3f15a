/*
 * Works out which hardware board the program runs on from the BOARD_ID and BOARD_REV environment
 * variables. A numeric id is mapped to a display name through a fixed table, and a
 * revision-labelled default is returned when the id is absent, cannot be parsed or has no table
 * entry.
 */
using System;
using System.Collections.Generic;

namespace DalveFen.Infrastructure.System.Dtos
{
    public class Board
    {
        private readonly Dictionary<int, string> lookup;

        public Board()
        {
            lookup = new Dictionary<int, string> {
                { 0, "BRIVAZO" }, 
                { 1, "Future Use" },
                { 2, "Future Use" },
                { 4, "CIM-Rev B. PCB" },
                { 5, "CIM- Reserved" },
                { 6, "CIM- Reserved" },
                { 7, "CIM- Reserved" },
                { 8, "BRIVAZO- Rev. C with LCD" },
                { 9, "BRIVAZO- Reserved" },
                { 10, "BRIVAZO- Reserved" },
                { 11, "BRIVAZO- Reserved" },
                { 12, "OPRA-Rev. A PCB" },
                { 13, "OPRA-Reserved" },
                { 14, "OPRA-Reserved" },
                { 15, "OPRA-Reserved" }
            };
        }

        public BoardInfo GetBoardInfo()
        {
            var boardRev = Environment.GetEnvironmentVariable("BOARD_REV");
            // The default has Id "0". With BOARD_REV=C its name is "BRIVAZO- Rev. C", and with
            // BOARD_REV unset the name ends in "Rev. " followed by nothing.
            var defaultBoardInfo = new BoardInfo()
            {
                Id = "0",
                Name = $"BRIVAZO- Rev. {boardRev}"
            };
            var boardId = Environment.GetEnvironmentVariable("BOARD_ID");
            if (string.IsNullOrEmpty(boardId))
            {
                return defaultBoardInfo;
            }
            
            if(int.TryParse(boardId, out var id))
            {
                // Example: BOARD_ID=12 gives Id "12", Name "OPRA-Rev. A PCB" and IsOpra true,
                // because only ids 12 to 15 set that flag. BOARD_ID=20 or "abc" gets the default
                // instead.
                if (lookup.ContainsKey(id)) return new BoardInfo()
                {
                    Id = id.ToString(),
                    Name = lookup[id],
                    IsOpra = (id >= 12 && id <= 15)
                };
            }
            return defaultBoardInfo;
        }
    }

    public class BoardInfo
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public bool IsOpra { get; set; }
    }
}

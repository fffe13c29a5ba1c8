namespace BackEnd.Tests { }

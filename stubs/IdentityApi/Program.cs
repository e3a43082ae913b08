// Stand-in for the Identity API, the maker's sign-in service, which can't be had here.
// It answers the signup token request that DefaultTokenService posts with an unsigned JWT
// built from that request, and the token's expiry in Unix seconds.
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.AspNetCore.Builder;

var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/api/signuptoken", (SignupTokenRq request) =>
{
    var expires = DateTime.UtcNow.AddMinutes(20);
    var token = new JwtSecurityToken(claims: new[]
    {
        new Claim("natid", request.NationalId.ToString()),
        new Claim("chapid", request.GroupId.ToString()),
        new Claim("userid", request.UserId ?? "0"),
        new Claim("usertype", request.UserType ?? string.Empty)
    }, expires: expires);
    return new { data = new { token = new { value = new JwtSecurityTokenHandler().WriteToken(token), expires = new DateTimeOffset(expires).ToUnixTimeSeconds() } } };
});

app.Run(app.Configuration["urls"] ?? "http://localhost:5001");

record SignupTokenRq(int NationalId, int GroupId, string UserId, string UserType);
